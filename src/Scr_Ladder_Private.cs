/*
 * Holds the ladder screen's helpers: showing and hiding the lists, rebuilding the hold list,
 * parsing device address strings, reading live PLC values, running the cell edit dialog, and
 * reporting PLC reload results. Addresses are strings: a one-letter prefix I, O, C, S, A or R with
 * digits; TM or CT with digits; a "#" constant; or a register bit such as "R10.2".
 * isDeviceInputValid checks form and range, GetDeviceNumber, GetDeviceName and GetDeviceBitNumber
 * split an address into parts, and NormalizeInput builds a padded form. EditCell uses the cell's
 * group and key, through isSupportedCell and bNeedTrimDeviceName, to decide editability and
 * whether the dialog shows bare numbers.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using static Calleno.MMICommon.Tools.DiskEnum;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Calleno.MMICommon
{
    partial class Scr_Ladder 
    {
        #region Private Functions

        /// <summary>
        /// show watchlist and holdlist
        /// </summary>
        private void ShowWatchAndHoldList()
        {
            // The title labels belong to the browser page and are toggled through property
            // strings. The lists are raised above the ladder, and the value timer starts.
            m_ocbCncLadder.ComponentProperty["Lab_WatchListTitle.Visible"] = "True";            
            m_listViewWatch.Visible = true;
            m_listViewWatch.BringToFront();
            m_tmr100ms.Enabled = true;

            m_ocbCncLadder.ComponentProperty["Lab_HoldListTitle.Visible"] = "True";
            m_listViewHold.Visible = true;
            m_listViewHold.BringToFront();
        }

        private void HideWatchAndHoldList()
        {
            m_ocbCncLadder.ComponentProperty["Lab_WatchListTitle.Visible"] = "False";
            // Each step of ShowWatchAndHoldList is reversed, including stopping the timer.
            m_listViewWatch.SendToBack();
            m_listViewWatch.Visible = false;
            m_tmr100ms.Enabled = false;

            m_ocbCncLadder.ComponentProperty["Lab_HoldListTitle.Visible"] = "False";
            m_listViewHold.SendToBack();
            m_listViewHold.Visible = false;
        }

        private void RefreshHoldList()
        {
            // Rebuilt from scratch on each call. A null array from GetHoldArray(512) adds no rows.
            // Names are padded to at least three digits, so 7 becomes "I007".
            m_listViewHold.Items.Clear();

            int[] nHoldArray = Cnc.PLC.IBit.GetHoldArray(512);
            if (nHoldArray != null)
            {
                for (int i = 0; i < nHoldArray.Length; i++)
                {
                    string szCellName = String.Format("I{0:000}", nHoldArray[i]);
                    ListViewItem item = new ListViewItem(szCellName);
                    item.SubItems.Add(GetDeviceValue(szCellName));
                    m_listViewHold.Items.Add(item);
                }
            }

            // Held output bits are listed too; DoLadderListDelete releases them through OBit.
            nHoldArray = Cnc.PLC.OBit.GetHoldArray(512);
            if (nHoldArray != null)
            {
                for (int i = 0; i < nHoldArray.Length; i++)
                {
                    string szCellName = String.Format("O{0:000}", nHoldArray[i]);
                    ListViewItem item = new ListViewItem(szCellName);
                    item.SubItems.Add(GetDeviceValue(szCellName));
                    m_listViewHold.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first row whose text matches under Str.Equ. A null list
        /// or empty text returns -1.
        /// </summary>
        private int FindListViewItemIndex(ListView listview, string szFindItem)
        {
            if (listview == null || szFindItem.Length == 0)
            {
                return -1;
            }
            for (int i = 0; i < listview.Items.Count; i++)
            {
                ListViewItem item = listview.Items[i];

                if (Str.Equ(szFindItem, item.Text))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first selected row's text, or "" when the list is empty or nothing is
        /// selected.
        /// </summary>
        private string GetListViewSelectedItem(ListView listview)
        {
            if (listview == null || listview.Items.Count <= 0 || listview.SelectedIndices.Count <= 0)
            {
                return "";
            }
            return listview.Items[listview.SelectedIndices[0]].Text;
        }

        private string ClearBiCellDeviceInput(string szCellName)
        {
            // Case-insensitive check for cell names beginning with one of these operation words.
            // Such names give an empty watch prefill.
            Regex isBiCellName = new Regex(@"^(ADD|SUB|MUL|DIV|MOV|CMP|MOD|AND|OR|XOR|BGND)+", RegexOptions.IgnoreCase);
            if (isBiCellName.IsMatch(szCellName)) 
            {
                // these devices are pulse device...
                return "";
            }
            // For names starting with "TIM" or "Cnt", the first argument of the cell under the
            // cursor is returned instead of the name.
            if (szCellName.StartsWith("TIM") || szCellName.StartsWith("Cnt"))
            {                
                int nCol = m_ocladCncLadder.GetCurrentCol();
                int nRow = m_ocladCncLadder.GetCurrentRow();  
                List<string> argValList = m_ocladCncLadder.GetArgsValsList(nCol, nRow);
                szCellName = argValList[0];
            }
            return szCellName;
        }

        private void ReloadPLC()
        {
            TReloadStatus ReloadStatus;

            // An unsupported version only shows its message. Otherwise each failing subsystem adds
            // a line, and an empty text means the reload succeeded.
            ReloadStatus = Calleno.OpenCNC.Cnc.PLC.Reload();

            if (ReloadStatus.isVersionSupport == false)
            {
                ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::NotSupportReload"), "");
                return;
            }

            string ReloadFailMsg = "";
            ReloadFailMsg = GetMsgFromReloadStatus(ReloadStatus);

            if (ReloadFailMsg.Length != 0)
            {
                string szMSG = ResMap.Lookup("CncLadder::Hint::ReloadPLCStateIncorrect") + "\n\n" +
                       ResMap.Lookup("CncLadder::Hint::SystemDetected") + "\n    " +
                       ReloadFailMsg;
                ShowMessageBox.Show(szMSG, "");
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::ReloadPLCSuccess"), "");
            }
        }

        private string GetMsgFromReloadStatus(TReloadStatus ReloadStatus)
        {
            string szReloadFailMsg = "";

            // Each set flag appends its localized line followed by a newline and indent, lining up
            // under the "\n    " added after the header.
            if (ReloadStatus.bCncStateErr)
                szReloadFailMsg += ResMap.Lookup("CncLadder::Hint::CNCStateError") + "\n    ";

            if (ReloadStatus.bSPlcStateErr)
                szReloadFailMsg += ResMap.Lookup("CncLadder::Hint::SerialPLCStateError") + "\n    ";

            if (ReloadStatus.bRotStateErr)
                szReloadFailMsg += ResMap.Lookup("CncLadder::Hint::RotStateError") + "\n    ";

            if (ReloadStatus.bLaserStateErr)
                szReloadFailMsg += ResMap.Lookup("CncLadder::Hint::LaserStateError") + "\n";

            return szReloadFailMsg;
        }

        /// <summary>
        /// Shows a multi-field dialog with one field per argument, prefilled with the current
        /// values. It reopens until every value is valid or the user cancels. Valid values are
        /// joined with commas and written through SetCellArgs. It returns true only when the
        /// control accepts them.
        /// </summary>
        private bool EditCell(int nCol, int nRow)
        {
            string szMultiInputBoxTitle = "";
            string szMultiInputBoxMsg = "";
            List<string> szValueList = new List<string>();
            List<string> szArgsList = new List<string>();


            string szCellGroup = m_ocladCncLadder.GetCellGroup(nCol, nRow);
            string szCellKey = m_ocladCncLadder.GetCellKey(nCol, nRow);
            // For trimmed cells the dialog shows numbers without their prefix.
            // GetInputBoxValueList puts each field's prefix back from the existing argument at the
            // same index.
            bool bNeedTrimDeviceNameCell = bNeedTrimDeviceName(szCellGroup, szCellKey);

            string szCellType = m_ocladCncLadder.GetCellType(nCol, nRow);
            string szCellHint = m_ocladCncLadder.GetCellHint(nCol, nRow);

            int nArgsNum = m_ocladCncLadder.GetArgsNum(nCol, nRow);
            List<string> ArgsTypesList = m_ocladCncLadder.GetArgsTypesList(nCol, nRow);
            List<string> ArgsTitlesList = m_ocladCncLadder.GetArgsTitlesList(nCol, nRow);
            // Uses this class's GetArgsValsList, which applies trimming, rather than the control's
            // raw list.
            List<string> ArgsValsList = GetArgsValsList(nCol, nRow, bNeedTrimDeviceNameCell);

            szMultiInputBoxTitle = "Edit Cell";
            szMultiInputBoxMsg = szCellType + " " + szCellHint;

            // Expects the title and value lists to hold at least nArgsNum entries each.
            for (int i = 0; i < nArgsNum; i++)
            {
                szValueList.Add(ResMap.Lookup(ArgsTitlesList[i]));
                szArgsList.Add(ArgsValsList[i]);
            }

            DialogResult result;
            List<string> szInputBoxValueList;
            //While 迴圈不斷重複開啟對話框，若輸入正確則離開，否則提示訊息
            while (true)
            {
                result = MultiInputBox.Show(szMultiInputBoxTitle, szMultiInputBoxMsg, nArgsNum, szValueList, szArgsList);
                if (result == DialogResult.Cancel)
                {
                    return false;
                }
                // Values are checked after any prefix has been put back, and the check is
                // case-sensitive, so a full-name entry "i5" is rejected while "I5" passes.
                szInputBoxValueList = GetInputBoxValueList(nCol, nRow, bNeedTrimDeviceNameCell);
                bool bInputCheckOk = true;

                for (int i = 0; i < szInputBoxValueList.Count; i++)
                {
                    // Every field is checked before reopening, so each bad field gets its own
                    // message. The message quotes the text as typed.
                    if (!isDeviceInputValid((string)szInputBoxValueList[i]))
                    {
                        bInputCheckOk = false;
                        ShowMessageBox.Show(MultiInputBox.InputValueList[i] + " " + ResMap.Lookup("CncLadder::AddressExpressionIllegal"), "", Frm_MMIMessageBox.InputButton.OK, Frm_MMIMessageBox.ButtonDefault.Button1);
                    }
                }
                if (bInputCheckOk) break;

                // The reopened dialog is prefilled with the raw typed text, without the reattached
                // prefix.
                for (int i = 0; i < szArgsList.Count; i++)
                {
                    szArgsList[i] = (string)MultiInputBox.InputValueList[i];
                }
            }
            string szArgList = "";
            //For迴圈將輸入值用','隔開
            for (int i = 0; i < szInputBoxValueList.Count; i++)
            {
                if (i > 0)
                {
                    szArgList += ",";
                }
                szArgList += (string)szInputBoxValueList[i];
            }

            bool bInputCntOK = m_ocladCncLadder.SetCellArgs(nCol, nRow, szArgList);
            if (!bInputCntOK)
            {
                ShowMessageBox.Show(ResMap.Lookup("CncLadder::Hint::CellEditFail"), "", Frm_MMIMessageBox.InputButton.OK, Frm_MMIMessageBox.ButtonDefault.Button1);
                return false;
            }
            return true;
        }

        /// <summary>
        /// check cell is supported or not...
        /// </summary>
        private bool isSupportedCell(int nPosX, int nPosY)
        {
            // The group text is parsed as a number, while the key is matched as an exact string,
            // so case matters. Only these keys return true: group 0 keys 01, 03, 09 and 0A; group
            // 1 keys 0E, 10, 05 and 07; group 4 keys 70 and 72; group 6's eight listed keys; and
            // group 9 key B0. Every other key, and any group outside 0–14, returns false.
            bool bIsSupportedCell = false;

            string szGroup = m_ocladCncLadder.GetCellGroup(nPosX, nPosY);
            string szKey = m_ocladCncLadder.GetCellKey(nPosX, nPosY);

            int nGroup = Num.IntParse(szGroup);
            switch (nGroup)
            {
                case 0:     // Contact...
                    switch (szKey)
                    {
                        case "01":  //Open...
                        case "03":  //Closed...
                        case "09":  //Trigger +...
                        case "0A":  //Trigger -...
                            bIsSupportedCell = true;
                            break;
                        case "0B":  //S/R...
                        case "0C":  //S...
                        case "0D":  //u/d...
                        case "FF":  //NOP...
                        default:
                            bIsSupportedCell = false;
                            break;
                    }
                    break;
                case 1:     // Coil...
                    switch (szKey)
                    {
                        case "0E":  //Normal...
                        case "10":  //On Set...
                        case "05":  //Pulse +...
                        case "07":  //Pulse -...
                            bIsSupportedCell = true;
                            break;
                        case "12":  //level
                        case "14":  //level reverse
                        default:
                            bIsSupportedCell = false;
                            break;
                    }
                    break;
                case 2:     // C Coil...
                    switch (szKey)
                    {
                        case "21":  // On +                        
                        case "27":  // On -
                        case "2D":  // On DF
                        case "33":  // on @
                        case "39":  // on //
                        case "45":  // On TM
                        case "4B":  // On CT
                        case "57":  // OFF +
                        case "5D":  // OFF -
                        default:
                            bIsSupportedCell = false;
                            break;
                    }
                    break;
                case 3:     // Trigger...
                    switch (szKey)
                    {
                        case "5E":  // On/
                        case "62":  // On@
                        case "66":  // on TM
                        case "6A":  // On CT
                        case "6C":  // OFF &
                        case "6E":  // OFF$
                        default:
                            bIsSupportedCell = false;
                            break;
                    }
                    break;
                case 4:     // Timer...
                    switch (szKey)
                    {
                        case "70":  //TON
                        case "72":  //TOFF
                            bIsSupportedCell = true;
                            break;
                        default:
                            bIsSupportedCell = false;
                            break;
                    }
                    break;
                case 5:     // One shot...
                    switch (szKey)
                    {
                        //One shot...
                        case "81":  // On +                        
                        case "87":  // On -
                        case "8D":  // On DF
                        case "93":  // on @
                        case "99":  // on //
                        case "A5":  // On TM
                        case "AB":  // On CT
                        default:
                            bIsSupportedCell = false;
                            break;
                    }
                    break;
                case 6:     // Math...
                    string szKeyValue = szKey;
                    switch (szKeyValue)
                    {
                        case "C2":  // ADD
                        case "C3":  // SUB
                        case "C4":  // MUL
                        case "C5":  // Div
                        case "E7":  // Div
                        case "E2":  // Div
                        case "E3":  // Div
                        case "E4":  // Div
                            bIsSupportedCell = true;
                            break;
                        default:
                            bIsSupportedCell = false;
                            break;
                    }
                    break;
                case 7:     // Math...
                    switch (szKey)
                    {
                        // Math...
                        case "C6":  // EQ
                        case "C7":  // NE
                        case "C8":  // LT
                        case "C9":  // LTE
                        case "E0":  // GT
                        case "E1":  // GTE
                        case "E5":  // GT
                        case "E6":  // GTE
                        case "E9":  // GT
                        case "EA":  // GTE
                        default:
                            bIsSupportedCell = false;
                            break;
                    }
                    break;
                case 8:
                    // Move...
                    // Not support because most of the devices are the same as new devices.
                    // Use math tool intead.
                    switch (szKey)
                    {
                        // Move
                        case "CA":  // MOV
                        case "CB":  // MOVN
                        case "CF":  // MOVN
                        case "D0":  // MOVN
                        case "D5":  // B16
                        case "FD":  // B5
                        default:
                            bIsSupportedCell = false;
                            break;
                    }
                    break;
                case 9:     // Mathematics...
                    switch (szKey)
                    {
                        //Mathematics...
                        case "B0":  // ADD
                            bIsSupportedCell = true;
                            break;
                        case "B8":  // SUE 
                        case "B9":  // MUL
                        case "BB":  // MOD
                        case "BC":  // AND
                        case "BD":  // OR
                        case "BE":  // XOR
                        case "D7":  // BCDB                          
                        default:
                            bIsSupportedCell = false;
                            break;
                    }
                    break;
                case 10:       // Block...
                    switch (szKey)
                    {
                        //Block...
                        case "D8":  // MOD
                        case "D9":  // B24
                        case "DA":  // SUB32
                        case "DB":  // MUL32 
                        case "DC":  // MUL24
                        case "DE":  // DIV32
                        case "DF":  // DIV24
                        case "EB":  // S32
                        case "EC":  // S24
                        default:
                            bIsSupportedCell = false;
                            break;
                    }
                    break;
                case 11:     //FOR...
                    bIsSupportedCell = false;
                    break;
                case 12:     //NEXT...
                    bIsSupportedCell = false;
                    break;
                case 13:     //LIME...
                    bIsSupportedCell = false;
                    break;
                case 14:     //LOC...
                    switch (szKey)
                    {
                        case "F0":     //FuncCell 0xF0                    
                        case "F1":     //FuncCell 0xF1
                        default:
                            bIsSupportedCell = false;
                            break;
                    }
                    break;
            }
            return bIsSupportedCell;
        }

        /// <summary>
        /// decide whether need to trim device name prefix.
        /// </summary>
        /// <param name="szGroup"></param>
        /// <param name="szKey"></param>
        /// <returns></returns>
        private bool bNeedTrimDeviceName(string szGroup, string szKey)
        {
            // Trimming applies to a subset of the supported cells: group 0 keys 09 and 0A, group 4
            // keys 70 and 72, the eight group 6 keys, and group 9 key B0. Plain contacts and coils
            // keep full device names in the dialog.
            bool bDoTrim = false;
            int nGroup = Num.IntParse(szGroup);

            switch (nGroup)
            {
                case 0:     // Contact...
                    switch (szKey)
                    {
                        case "09":  // Trigger +
                        case "0A":  // Trigger -
                            bDoTrim = true;
                            break;
                        default:
                            bDoTrim = false;
                            break;
                    }
                    break;
                case 4:     // Timer...
                    switch (szKey)
                    {
                        case "70":  //TON
                        case "72":  //TOFF
                            bDoTrim = true;
                            break;
                        default:
                            bDoTrim = false;
                            break;
                    }
                    break;
                case 6:     // Math...
                    string szKeyValue = szKey;
                    switch (szKeyValue)
                    {
                        case "C2":  // ADD
                        case "C3":  // SUB
                        case "C4":  // MUL
                        case "C5":  // Div
                        case "E7":  // Div
                        case "E2":  // Div
                        case "E3":  // Div
                        case "E4":  // Div
                            bDoTrim = true;
                            break;
                        default:
                            bDoTrim = false;
                            break;
                    }
                    break;
                case 9:     // Mathematics...
                    string szKeyValue_9 = szKey;
                    //Mathematics...
                    switch (szKeyValue_9)
                    {                        
                        case "B0":  // ADD
                            bDoTrim = true;
                            break;
                        default:
                            bDoTrim = false;
                            break;
                    }
                    break;
                default:
                    bDoTrim = false;
                    break;
            }
            return bDoTrim;
        }

        private List<string> GetArgsValsList(int nCol, int nRow, bool bNeedTrimDeviceNameCell)
        {
            List<string> szInputBoxValueList=new List<string>();
            List<string>  argValList;
            // Trimmed cells show only the number of each argument, so "TM5" is shown as "5".
            argValList = m_ocladCncLadder.GetArgsValsList(nCol, nRow);
            if (bNeedTrimDeviceNameCell)
            {   
                for (int i = 0; i < argValList.Count; i++)
                {                  
                    string szShownValue = GetDeviceNumber(argValList[i]).ToString();
                    int nBitIndex = GetDeviceBitNumber(argValList[i]);
                    if (nBitIndex > -1)
                    {
                        // Register bit addresses keep their bit index, so "R10.2" shows as "10.2".
                        szShownValue += "." + nBitIndex.ToString();
                    }
                    szInputBoxValueList.Add(szShownValue);
                }
            }
            else
            {
                // Untrimmed cells return the control's list unchanged.
                szInputBoxValueList = argValList;
            }
            return szInputBoxValueList;
        }

        private List<string> GetInputBoxValueList(int nCol, int nRow, bool bNeedTrimDeviceNameCell)
        {
            int nIndex = 0;
            List<string> ArgsValsList;
            List<string> szInputBoxValueList = new List<string>();
            // The prefix comes from the cell's current argument at the same position, so an
            // existing "#5" with typed "7" becomes "#7".
            ArgsValsList = m_ocladCncLadder.GetArgsValsList(nCol, nRow);
            if (bNeedTrimDeviceNameCell)
            {
                
                foreach (string szInputValue in MultiInputBox.InputValueList)
                {
                    szInputBoxValueList.Add(GetDeviceName(ArgsValsList[nIndex]) + szInputValue);
                    nIndex++;
                }
            }
            else
            {
                // Untrimmed cells return the dialog's own list.
                szInputBoxValueList = MultiInputBox.InputValueList;
            }
            return szInputBoxValueList;
        }

        /// <summary>
        /// Uppercases and validates, then pads the number: "r7" becomes "R00007", "ct3" becomes
        /// "CT003", and "r10.2" becomes "R010.02". The result is "" when the input is invalid, out
        /// of range, or has a prefix not listed here, such as a "#" constant.
        /// </summary>
        private string NormalizeInput(string szInput)
        {
            string szNormalized = "";
            szInput = szInput.ToUpper();
            if (!isDeviceInputValid(szInput))
            {
                return "";
            }
            int nAddressValue = GetDeviceNumber(szInput);
            if (nAddressValue == -1)
            {
                return "";
            }

            char nPrefix = szInput[0];
            switch (nPrefix)
            {
                //zero padding to 3 digits:
                case 'A':
                case 'I':
                case 'O':
                case 'S':
                    // A, I, O and S addresses are all bounded by IBit.Length.
                    if (nAddressValue < Cnc.PLC.IBit.Length)
                    {
                        szNormalized = String.Concat(szInput[0], String.Format("{0:000}", nAddressValue));
                    }
                    break;
                case 'C':
                    if (szInput[1] == 'T')  // CT\d{1,3}
                    {
                        if (nAddressValue < Cnc.PLC.Counter.Length)
                        {
                            szNormalized = szInput.Substring(0, 2) + String.Format("{0:000}", nAddressValue);
                        }
                    }
                    else    // C\d{1,3}
                    {
                        if (nAddressValue < Cnc.PLC.CBit.Length)
                        {
                            szNormalized = String.Concat(szInput[0], String.Format("{0:000}", nAddressValue));
                        }
                    }
                    break;
                case 'T':
                    if (szInput[1] == 'M')  //TM\d{1,3}
                    {
                        // TM addresses are bounded by Timer.Length here.
                        if (nAddressValue < Cnc.PLC.Timer.Length)
                        {
                            szNormalized = szInput.Substring(0, 2) + String.Format("{0:000}", nAddressValue);
                        }
                    }
                    break;
                case 'R':
                    int nBit = GetDeviceBitNumber(szInput);
                    if (nBit > -1)
                    {
                        // The bit form has fixed limits, register 639 and bit 31, independent of
                        // RRegister.Length.
                        if (nAddressValue <= 639 && nBit <= 31)
                        {
                            szNormalized = String.Concat(szInput[0], String.Format("{0:000}.{1:00}", nAddressValue, nBit));
                        }
                    }
                    else
                    {
                        if (nAddressValue < Cnc.PLC.RRegister.Length)
                        {
                            szNormalized = String.Concat(szInput[0], String.Format("{0:00000}", nAddressValue));
                        }
                    }
                    break;
                // B, P and Q yield "". The validation regex already rejects these prefixes.
                case 'B':
                    // Not support now
                    break;
                case 'P':
                    // Not support now
                    break;
                case 'Q':
                    // Not support now
                    break;
            }
            return szNormalized;
        }

        private bool isDeviceInputValid(string szInput)
        {
            bool bValid = false;
            // These patterns are case-sensitive, so callers uppercase first when they need
            // lowercase input accepted.
            Regex deviceExp = new Regex(@"^[IOCSAR]{1}[0-9]+$");
            Regex counterExp = new Regex(@"^(TM|CT)[0-9]+$");
            Regex valueExp = new Regex(@"^[#]{1}[+-]{0,1}[0-9]+$");
            Regex registerExp = new Regex(@"^[R]{1}[0-9]+[.]{1}[0-9]+$");

            if (deviceExp.IsMatch(szInput) && !counterExp.IsMatch(szInput))
            {
                int nDevNumber = 0;
                switch (szInput[0])
                {
                    case 'A':
                    case 'I':
                    case 'O':
                    case 'S':
                    case 'C':
                        nDevNumber = GetDeviceNumber(szInput);
                        bValid = nDevNumber < Cnc.PLC.IBit.Length;
                        break;
                    case 'R':
                        nDevNumber = GetDeviceNumber(szInput);
                        // Plain R registers are only checked below UInt16.MaxValue here;
                        // NormalizeInput additionally limits them to RRegister.Length.
                        bValid = nDevNumber < UInt16.MaxValue;
                        break;
                    case 'B':
                    case 'P':
                    case 'Q':
                        break;
                }
            }
            else if (valueExp.IsMatch(szInput))
            {
                int nValue = Num.IntParse(szInput.Substring(1));
                // Constants must lie strictly inside the Int16 range: "#32767" is rejected and
                // "#32766" is accepted.
                bValid = (nValue > Int16.MinValue && nValue < Int16.MaxValue);
            }
            else if (counterExp.IsMatch(szInput))
            {
                int nValue = Num.IntParse(szInput.Substring(2));
                // Both TM and CT addresses are checked against Counter.Length.
                bValid = nValue < Cnc.PLC.Counter.Length;
            }
            else if (registerExp.IsMatch(szInput))
            {
                int nValue = GetDeviceNumber(szInput);
                int nBit = GetDeviceBitNumber(szInput);
                // A register bit such as "R10.2" is valid when the register is at most 639 and the
                // bit below 32.
                if (nValue <= 639 && nBit < 32)
                {
                    bValid = true;
                }
            }
            return bValid;

        }

        /// <summary>
        /// Clamps to between 1 and GetTotalRows: -3 becomes 1, and a value past the end becomes the
        /// last row.
        /// </summary>
        private int SetValueInBoundry(int nInputRow)
        {
            if (nInputRow <= 0)
            {
                return 1;
            }
            bool bExceedBoundry = nInputRow > m_ocladCncLadder.GetTotalRows();
            if (bExceedBoundry)
            {
                return m_ocladCncLadder.GetTotalRows();
            }
            return nInputRow;
        }

        /// <summary>
        /// Extracts the number part: "I012" gives 12, "#-5" gives -5, "CT7" gives 7 and "R10.2"
        /// gives 10. Anything else gives -1, which callers treat as no device.
        /// </summary>
        private int GetDeviceNumber(string szInput)
        {
            Regex deviceExp = new Regex(@"^[IOCSAR]{1}[0-9]+$");
            Regex counterExp = new Regex(@"^(TM|CT)[0-9]+$");
            Regex valueExp = new Regex(@"^[#]{1}[+-]{0,1}[0-9]+$");
            if (deviceExp.IsMatch(szInput))
            {
                return Num.FastIntParse(szInput.Substring(1));
            }
            else if (valueExp.IsMatch(szInput))
            {
                return Num.IntParse(szInput.Substring(1));
            }
            else if (counterExp.IsMatch(szInput))
            {
                return Num.FastIntParse(szInput.Substring(2));
            }
            else if (szInput.StartsWith("R") && szInput.IndexOf(".") > 0)
            {
                int nIndexDot = szInput.IndexOf(".");
                return Num.FastIntParse(szInput.Substring(1, nIndexDot - 1));
            }
            return -1;
        }

        /// <summary>
        /// Returns the prefix that GetInputBoxValueList reattaches: one character, or two for TM
        /// and CT, "#" for constants, and "" for unrecognized text.
        /// </summary>
        private string GetDeviceName(string szInput)
        {
            Regex deviceExp = new Regex(@"^[IOCSAR]{1}[0-9]+$");
            Regex counterExp = new Regex(@"^(TM|CT)[0-9]+$");
            Regex valueExp = new Regex(@"^[#]{1}[+-]{0,1}[0-9]+$");
            Regex registerExp = new Regex(@"^[R]{1}[0-9]+[.]{1}[0-9]+$");
            if (deviceExp.IsMatch(szInput) && !counterExp.IsMatch(szInput))
            {
                return szInput.Substring(0, 1);
            }
            else if (valueExp.IsMatch(szInput))
            {
                return szInput.Substring(0, 1);
            }
            else if (counterExp.IsMatch(szInput))
            {
                return szInput.Substring(0, 2);
            }
            else if (registerExp.IsMatch(szInput))
            {
                return szInput.Substring(0, 1);
            }
            return "";
        }

        /// <summary>
        /// Returns the digits after the first dot, or -1 when there is no dot or the text starts
        /// with one.
        /// </summary>
        private int GetDeviceBitNumber(string szInput)
        {
            int nIndexDot = szInput.IndexOf(".");
            if (nIndexDot > 0)
            {
                return Num.FastIntParse(szInput.Substring(nIndexDot + 1));
            }
            return -1;
        }

        /// <summary>
        /// Returns the live value as text: the timer's elapsed time, the counter's count, or a
        /// register's decimal value. A register bit is shown as "0xFF" or "0x00" by masking, so
        /// R10.2 tests mask 4. Bit devices show "0xFF" only when the stored value is exactly 255.
        /// Unparsable input gives "".
        /// </summary>
        private string GetDeviceValue(string szInput)
        {
            string szValue = "";
            int nDeviceNumber = GetDeviceNumber(szInput);
            if (nDeviceNumber > -1)  //Read: IOSA
            {
                if (szInput.StartsWith("TM"))
                {
                    int nElapsed = Cnc.PLC.Timer[nDeviceNumber].Elapse;
                    szValue = nElapsed.ToString();
                }
                else if (szInput.StartsWith("CT"))
                {
                    int nCount = Cnc.PLC.Counter[nDeviceNumber].Count;
                    szValue = nCount.ToString();
                }
                else if (szInput.StartsWith("R"))
                {
                    int nBit, nMask;
                    nBit = GetDeviceBitNumber(szInput);
                    if (nBit > -1)
                    {
                        nMask = 1 << nBit;
                        if ((Cnc.PLC.RRegister[nDeviceNumber] & nMask) == nMask)
                        {
                            szValue = "0xFF";
                        }
                        else
                        {
                            szValue = "0x00";
                        }
                    }
                    else
                    {
                        szValue = Cnc.PLC.RRegister[nDeviceNumber].ToString();
                    }
                }
                else
                {
                    int nDevValue = 0;
                    switch (szInput[0])
                    {
                        case 'A':
                            nDevValue = Cnc.PLC.ABit[nDeviceNumber];
                            break;
                        case 'I':
                            nDevValue = Cnc.PLC.IBit[nDeviceNumber];
                            break;
                        case 'C':
                            nDevValue = Cnc.PLC.CBit[nDeviceNumber];
                            break;
                        case 'O':
                            nDevValue = Cnc.PLC.OBit[nDeviceNumber];
                            break;
                        case 'S':
                            nDevValue = Cnc.PLC.SBit[nDeviceNumber];
                            break;
                    }
                    if (nDevValue == 255)
                    {
                        szValue = "0xFF";
                    }
                    else
                    {
                        szValue = "0x00";
                    }
                }
            }
            return szValue;
        }

        /// <summary>
        /// Returns the counter or timer setting for CT and TM addresses, and "" for anything else.
        /// </summary>
        private string GetDeviceSetting(string szInput)
        {
            int nDeviceNumber = GetDeviceNumber(szInput);
            if (nDeviceNumber > -1)
            {
                switch (szInput[0])
                {
                    case 'C':
                        if (szInput[1] == 'T')//Read: CT\d{1,3}
                        {
                            int nSetting = Cnc.PLC.Counter[nDeviceNumber].Setting;
                            return nSetting.ToString();
                        }
                        break;
                    case 'T':
                        if (szInput[1] == 'M')//Read: TM\d{1,3}
                        {
                            int nSetting = Cnc.PLC.Timer[nDeviceNumber].Setting;
                            return nSetting.ToString();
                        }
                        break;
                }
            }
            return "";
        }
        #endregion //Private Functions
    }
}
