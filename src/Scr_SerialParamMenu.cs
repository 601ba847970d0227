/*
 * Screen that lists the serial servo vendors in use and lets the operator pick one before opening
 * its AXIS, SPLA or ROT parameter screen. On each show, UpdateSerialServoList rebuilds
 * m_ServoInfoList from the three IServoInfo sources, grouping axis names by vendor.
 * UpdateBrowserComposing then places up to five vendors on radio buttons in VendorOrder sequence,
 * and the first button is selected. A focus change calls UpdateAxisInfo, which maps the selected
 * caption back to a vendor, lists that vendor's axes in up to three label rows and enables only
 * the Fenu buttons for groups in use. The chosen vendor is kept in a static field that other
 * screens read through SelectedServoType after a Do* action raises the switch.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.SerialParamDef;

namespace Calleno.MMICommon
{
    internal class Scr_SerialParamMenu : ScreenBase
    {
        /// <summary>
        /// Number of radio buttons, RB_ServoType0 to RB_ServoType4, on the page; vendors found
        /// beyond this count get no button.
        /// </summary>
        private const int MAX_OPTIONCOUNT = 5;

        private OCBrowser m_OCBrowser;
        /// <summary>
        /// Keyed by vendor and rebuilt on every show; it holds only vendors that AddToServoList
        /// gives a display name.
        /// </summary>
        private Dictionary<SerialServoEnum.EVendorID, ServoInfo> m_ServoInfoList;
        /// <summary>
        /// Fixed display order for the radio buttons; a vendor absent from this array never gets a
        /// button, even if it is in m_ServoInfoList.
        /// </summary>
        private SerialServoEnum.EVendorID[] VendorOrder;
        // Vendor shown on each radio button, filled by UpdateBrowserComposing.
        private SerialServoEnum.EVendorID[] m_RadioBtnVendor = new SerialServoEnum.EVendorID[MAX_OPTIONCOUNT];
        /// <summary>
        /// Static, so the selection is shared by every instance and readable without one; each
        /// constructor call resets it through InitPrivateValue.
        /// </summary>
        private static SerialServoEnum.EVendorID m_SelectedServoType;
        /// <summary>
        /// Fetched once at construction; UpdateSerialServoList reads their axis lists again on
        /// every show.
        /// </summary>
        private IServoInfo m_AxisServoInfo;
        private IServoInfo m_SPLCAServoInfo;
        private IServoInfo m_RotServoInfo;

        //外部讀取資訊
        public static SerialServoEnum.EVendorID SelectedServoType
        {
            get
            {
                return m_SelectedServoType;
            }
        }

        //界面基礎
        string szFirstOptionName = "SerialServoType.RB_ServoType0";

        /// <summary>
        /// m_OCBrowser is created later in On_Init, not here, so On_Show and SetChildFocus depend
        /// on On_Init having run first.
        /// </summary>
        public Scr_SerialParamMenu()
        {
            ScreenName = "SerialParamMenu";
            m_szHelpFile = ScreenName;
            InitFenuActionDic();
            InitPrivateValue();
        }

        protected override void On_Hide(Object sender, ActionEventArgs e)
        {
        }

        protected internal override void On_KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs e)
        {
            base.On_KeyDown(sender, e);
        }

        protected internal override void SetChildFocus()
        {
            // Focus goes to the first radio button, which On_Show has already selected.
            m_OCBrowser.SetFocusTo(szFirstOptionName);
        }

        protected override void On_Init()
        {
            InitOCBrowser();
        }

        protected override void On_Show()
        {
            // Order matters: the dictionary must be rebuilt before buttons are composed from it,
            // and the first button is selected only after captions and visibility are set.
            UpdateSerialServoList();
            UpdateBrowserComposing();
            m_OCBrowser.ComponentProperty[szFirstOptionName + ".select"] = "True";
        }

        private void InitFenuActionDic()
        {
            // Each string key is an action name raised from the page and maps to one handler
            // below.
            AddAction("DoShowSerialTuningSetting", this.DoShowSerialTuningSetting);
            AddAction("DoShowAxisSerialParam", this.DoShowAxisSerialParam);
            AddAction("DoShowSPLCASerialParam", this.DoShowSPLCASerialParam);
            AddAction("DoShowRotSerialParam", this.DoShowRotSerialParam);
        }
        private void InitOCBrowser()
        {
            m_OCBrowser = new OCBrowser();
            m_OCBrowser.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            AddBrowserControlIntoScreen(m_OCBrowser);
            m_OCBrowser.Location = new Point(0, 0);
            m_OCBrowser.Size = new Size(Width, Height);
            m_OCBrowser.BorderStyle = BorderStyle.None;
            m_OCBrowser.RefreshEnabled = true;
            m_OCBrowser.OnFocusChanged += m_OCBrowser_OnFocusChanged;
            // The page is loaded once; later updates only change named component properties on it.
            m_OCBrowser.LoadPage(Paths.Res.RePath(@"Screen\SerialParamMenu\Brw_SerialParamMenu_main.xml"), true);
        }
        private void InitPrivateValue()
        {
            m_ServoInfoList = new Dictionary<SerialServoEnum.EVendorID, ServoInfo>();
            // Resets the static selection for the whole program whenever this screen is
            // constructed.
            m_SelectedServoType = (SerialServoEnum.EVendorID)99;
            m_AxisServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.AXIS);
            m_SPLCAServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.SPLA);
            m_RotServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.ROT);
            // Earlier entries take the lower buttons, so CALLENO, when present, always lands on
            // button 0.
            VendorOrder = new SerialServoEnum.EVendorID[]
            {
            SerialServoEnum.EVendorID.CALLENO,
            SerialServoEnum.EVendorID.CALLENO_V2,
            SerialServoEnum.EVendorID.CALLENO_Extend,
            SerialServoEnum.EVendorID.YASKAWA_SIGMA_5,
            SerialServoEnum.EVendorID.YASKAWA_SIGMA_5_Extend,
            SerialServoEnum.EVendorID.YASKAWA_SIGMA_7S,
            SerialServoEnum.EVendorID.YASKAWA_SIGMA_7S_Extend,
            SerialServoEnum.EVendorID.YASKAWA_SIGMA_M,
            SerialServoEnum.EVendorID.YASKAWA_SIGMA_M_Extend,
            SerialServoEnum.EVendorID.EVendor_3rd_PARTY,
            SerialServoEnum.EVendorID.EVendor_3rd_PARTY_Extend,
            SerialServoEnum.EVendorID.EVendor_DELTA_ECAT_A2E,
            SerialServoEnum.EVendorID.EVendor_PANASONIC_A5B,
            SerialServoEnum.EVendorID.EVednor_PANASONIC_A6B,
            SerialServoEnum.EVendorID.MITSUBISHI_ECAT_J4,
            SerialServoEnum.EVendorID.EVednor_PANASONIC_A6N,
            };
        }

        private void UpdateBrowserComposing()
        {
            // Hides all five buttons first, so buttons used on a previous show stay hidden when
            // fewer vendors are found now.
            ClearRadioButtonStatus();

            int nVendorOrderIndex = 0;
            for (int nRadioBtnCount = 0; nRadioBtnCount < MAX_OPTIONCOUNT; ++nRadioBtnCount)
            {
                string szOption = "SerialServoType.RB_ServoType" + nRadioBtnCount.ToString();
                string szRadioBtnCation = szOption + ".Caption";
                string szRadioBtnVisble = szOption + ".Visible";

				// Skips forward through VendorOrder to the next vendor present in the dictionary.
				// nVendorOrderIndex carries over between buttons, so each vendor is used at most
				// once. With only CALLENO and YASKAWA_SIGMA_5 present, button 0 gets CALLENO,
				// button 1 gets YASKAWA_SIGMA_5, the order then runs out, and buttons 2 to 4 stay
				// hidden.
				while(nVendorOrderIndex < VendorOrder.Length)
                {
                    SerialServoEnum.EVendorID nVendorType = VendorOrder[nVendorOrderIndex];
                    ServoInfo ServoInfo = new ServoInfo();

                    bool bFound = m_ServoInfoList.TryGetValue(nVendorType, out ServoInfo);
                    if (bFound == false)
                    {
                        ++nVendorOrderIndex;
                        continue;
                    }

                    m_OCBrowser.ComponentProperty[szRadioBtnVisble] = "True";
                    m_OCBrowser.ComponentProperty[szRadioBtnCation] = ServoInfo.szName;
                    // Records the exact vendor for each button, since two vendors can share a
                    // caption: CALLENO_V2 and CALLENO_Extend both show "CALLENO_V2".
                    m_RadioBtnVendor[nRadioBtnCount] = nVendorType;

                    ++nVendorOrderIndex;
                    break;
                }

                // Stops once the order is exhausted; with more than five vendors present, the
                // outer loop ends after button 4 and the rest are left off.
                if (nVendorOrderIndex >= VendorOrder.Length)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Stores the vendor for the selected caption, then rewrites the three label rows and three
        /// Fenu buttons. If that vendor is not in the dictionary, it returns before touching the
        /// screen, so the previous rows and buttons remain.
        /// </summary>
        private void UpdateAxisInfo()
        {
            string szSelectedRadioBtnCation = GetSelectedRadioCation();
            StoreSelectVendorType(szSelectedRadioBtnCation);

            ServoInfo SelectedVendorInfo = new ServoInfo();
            bool bFound = m_ServoInfoList.TryGetValue(m_SelectedServoType, out SelectedVendorInfo);
            if (bFound == false)
            {
                return;
            }

            //Initial
            for (int nCount = 1; nCount <= 3; ++nCount)
            {
                // Blanks all three rows first, so rows not refilled below stay empty.
                SetAxisInfoOnScreen(nCount, "", "");
            }
            SetFenuButton("Select_Axis", EBtn.Disable);
            SetFenuButton("Select_PLC", EBtn.Disable);
            SetFenuButton("Select_ROT", EBtn.Disable);

            //Modify
            int nCurInfoIndex = 1;
            // Rows are packed in the order axis, SPLCA, ROT, with empty groups skipped: a vendor
            // used only on SPLCA and ROT puts SPLCA in row 1 and ROT in row 2, and row 3 stays
            // blank.
            if (SelectedVendorInfo.usedAxes.Count > 0)
            {
                SetAxisInfoOnScreen(nCurInfoIndex, ResMap.Lookup("MMI::SerialParamSelect::AxisInfoMsg"), GetUsedAxis(SelectedVendorInfo.usedAxes));
                SetFenuButton("Select_Axis", EBtn.Enable);
                ++nCurInfoIndex;
            }

            if (SelectedVendorInfo.usedSPLCA.Count > 0)
            {
                SetAxisInfoOnScreen(nCurInfoIndex, ResMap.Lookup("MMI::SerialParamSelect::SPLCAInfoMsg"), GetUsedAxis(SelectedVendorInfo.usedSPLCA));
                SetFenuButton("Select_PLC", EBtn.Enable);
                ++nCurInfoIndex;
            }

            if (SelectedVendorInfo.usedROT.Count > 0)
            {
                SetAxisInfoOnScreen(nCurInfoIndex, ResMap.Lookup("MMI::SerialParamSelect::RotInfoMsg"), GetUsedAxis(SelectedVendorInfo.usedROT));
                SetFenuButton("Select_ROT", EBtn.Enable);
                ++nCurInfoIndex;
            }
        }

        /// <summary>
        /// nCount is 1-based and goes straight into the label names, so only 1 to 3 address
        /// existing rows.
        /// </summary>
        private void SetAxisInfoOnScreen(int nCount, string szAxisInfoMsg, string szAxisInfoContent)
        {
            string szAxisInfoMsgVariable = "Lab_AxisInfoMsg_" + nCount + ".Caption";
            string szAxisInfoContentVariable = "Lab_AxisInfoContent_" + nCount + ".Caption";
            m_OCBrowser.ComponentProperty[szAxisInfoMsgVariable] = szAxisInfoMsg;
            m_OCBrowser.ComponentProperty[szAxisInfoContentVariable] = szAxisInfoContent;
        }

        /// <summary>
        /// Marks the newly focused component selected and refreshes the axis rows, so moving focus
        /// across the radio buttons changes the selected vendor at once.
        /// </summary>
        private void m_OCBrowser_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            string szName = e.ComponentName;
            if (szFirstOptionName.IndexOf("RB_ServoType") == -1)
            {
                return;
            }
            string szState = szName + ".Select";
            m_OCBrowser.ComponentProperty[szState] = "True";
            //Event
            UpdateAxisInfo();
        }

        /// <summary>
        /// Maps a caption back to a vendor, using the vendor recorded for the selected button when
        /// its caption matches; otherwise the first match by display name in dictionary order wins.
        /// </summary>
        private void StoreSelectVendorType(string szVendorName)
        {
            for (int nRadioBtnCount = 0; nRadioBtnCount < MAX_OPTIONCOUNT; ++nRadioBtnCount)
            {
                string szOption = "SerialServoType.RB_ServoType" + nRadioBtnCount.ToString();
                if (m_OCBrowser.ComponentProperty[szOption + ".Visible"] == "True" && m_OCBrowser.ComponentProperty[szOption + ".Select"] == "True" && m_OCBrowser.ComponentProperty[szOption + ".Caption"] == szVendorName)
                {
                    m_SelectedServoType = m_RadioBtnVendor[nRadioBtnCount];
                    return;
                }
            }
            // Fallback when no visible, selected button carries that caption; if no display name
            // matches either, m_SelectedServoType keeps its previous value.
            foreach (var item1 in m_ServoInfoList.Values)
            {
                if (item1.szName == szVendorName)
                {
                    m_SelectedServoType = item1.type;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the caption of the lowest-numbered button that is both visible and selected, or
        /// an empty string when none is; property values are compared as the string "True".
        /// </summary>
        private string GetSelectedRadioCation()
        {
            string szSelectedRadioCation = "";
            for (int nRadioBtnCount = 0; nRadioBtnCount < MAX_OPTIONCOUNT; ++nRadioBtnCount)
            {
                string szOption = "SerialServoType.RB_ServoType" + nRadioBtnCount.ToString();
                //RadioButtion Visible
                string szRadioButtion = szOption + ".Visible";
                //RadioBtion Select
                string szRadioSelect = szOption + ".Select";
                //RadioButtion Caption
                string szRadioCation = szOption + ".Caption";
                if (m_OCBrowser.ComponentProperty[szRadioButtion] == "True")
                {
                    if (m_OCBrowser.ComponentProperty[szRadioSelect] == "True")
                    {
                        szSelectedRadioCation = m_OCBrowser.ComponentProperty[szRadioCation];
                        break;
                    }
                }
            }
            return szSelectedRadioCation;
        }

        private void ClearRadioButtonStatus()
        {
            for (int nRadioBtnCount = 0; nRadioBtnCount < MAX_OPTIONCOUNT; ++nRadioBtnCount)
            {
                string szOption = "SerialServoType.RB_ServoType" + nRadioBtnCount.ToString();
                //RadioButtion Caption
                string szRadioCation = szOption + ".Caption";
                //RadioButtion Visible
                string szRadioButtion = szOption + ".Visible";
                // Caption "N/A" and Visible "False" mark a button as unused; the other methods
                // only act on buttons whose Visible is "True".
                m_OCBrowser.ComponentProperty[szRadioCation] = "N/A";
                m_OCBrowser.ComponentProperty[szRadioButtion] = "False";
            }
        }

        private void DoShowSerialTuningSetting(object sender, EventArgs e)
        {
            // Switches screen without storing a vendor selection first.
            RaiseSwitchScreen();

        }

        private void DoShowAxisSerialParam(object sender, EventArgs e)
        {
            // Each Do*SerialParam handler stores the current selection before raising its action,
            // so the target screen reads the right vendor from SelectedServoType.
            string szSelectedRadioCation = GetSelectedRadioCation();
            StoreSelectVendorType(szSelectedRadioCation);
            RaiseBrowserAction(this, new ActionEventArgs("DoSwitchAxisSerialParam"));
        }

        private void DoShowSPLCASerialParam(object sender, EventArgs e)
        {
            string szSelectedRadioCation = GetSelectedRadioCation();
            StoreSelectVendorType(szSelectedRadioCation);
            RaiseBrowserAction(this, new ActionEventArgs("DoSwitchSPLCASerialParam"));
        }

        private void DoShowRotSerialParam(object sender, EventArgs e)
        {
            string szSelectedRadioCation = GetSelectedRadioCation();
            StoreSelectVendorType(szSelectedRadioCation);
            RaiseBrowserAction(this, new ActionEventArgs("DoSwitchRotSerialParam"));
        }

        private void UpdateSerialServoList()
        {
            // Cleared and rebuilt on each show, so removed vendors or axes do not linger.
            m_ServoInfoList.Clear();

            List<Machine.SerialServo.AxisInfo> AxisVendor = m_AxisServoInfo.GetAxisInfoList();
            for (int i = 0; i < AxisVendor.Count; i++)
            {
                SerialServoEnum.EVendorID nVentorType = AxisVendor[i].VendorID;
                string szName = AxisVendor[i].szName;
                // Names from the axis source are filed under RUNNING_AXIS, which AddToServoList
                // puts in usedAxes.
                AddToServoList(nVentorType, szName, SerialServoEnum.AxisType.RUNNING_AXIS);
            }

            List<Machine.SerialServo.AxisInfo> SPLCAVendor = m_SPLCAServoInfo.GetAxisInfoList();
            for (int i = 0; i < SPLCAVendor.Count; i++)
            {
                SerialServoEnum.EVendorID nVentorType = SPLCAVendor[i].VendorID;
                string szName = SPLCAVendor[i].szName;
                AddToServoList(nVentorType, szName, SerialServoEnum.AxisType.SPLA);
            }

            List<Machine.SerialServo.AxisInfo> RotVendor = m_RotServoInfo.GetAxisInfoList();
            for (int i = 0; i < RotVendor.Count; i++)
            {
                SerialServoEnum.EVendorID nVentorType = RotVendor[i].VendorID;
                string szName = RotVendor[i].szName;
                AddToServoList(nVentorType, szName, SerialServoEnum.AxisType.ROT);
            }


        }

        /// <summary>
        /// Adds one axis name to its vendor's entry and creates the entry the first time that
        /// vendor appears.
        /// </summary>
        private void AddToServoList(SerialServoEnum.EVendorID vendorType, string szName, SerialServoEnum.AxisType axisType)
        {
            ServoInfo servoInfo = new ServoInfo();
            // ServoInfo is a struct, so TryGetValue yields a copy, but its lists are shared
            // references, and adding to them updates the stored entry without writing the struct
            // back.
            if (m_ServoInfoList.ContainsKey(vendorType))
            {
                m_ServoInfoList.TryGetValue(vendorType, out servoInfo);
                switch (axisType)
                {
                    case SerialServoEnum.AxisType.RUNNING_AXIS:
                        servoInfo.usedAxes.Add(szName);
                        break;
                    case SerialServoEnum.AxisType.SPLA:
                        servoInfo.usedSPLCA.Add(szName);
                        break;
                    case SerialServoEnum.AxisType.ROT:
                        servoInfo.usedROT.Add(szName);
                        break;
                    default:
                        break;

                }
                return;
            }

            // A new entry gets all three lists, so later calls can add to any group.
            servoInfo.usedAxes = new List<string>();
            servoInfo.usedSPLCA = new List<string>();
            servoInfo.usedROT = new List<string>();
            servoInfo.type = vendorType;
            switch (axisType)
            {
                case SerialServoEnum.AxisType.RUNNING_AXIS:
                    servoInfo.usedAxes.Add(szName);
                    break;
                case SerialServoEnum.AxisType.SPLA:
                    servoInfo.usedSPLCA.Add(szName);
                    break;
                case SerialServoEnum.AxisType.ROT:
                    servoInfo.usedROT.Add(szName);
                    break;
                default:
                    // An unknown axis type returns before the entry is stored.
                    return;
            }

            // Only vendors whose case sets a name are stored. MITSUBISHI_ECAT_J3, CALLENO_Virtual,
            // EVendorID_YASKAWA_SIGMA_Generic, EVendor_Invalid and unlisted vendors are dropped,
            // so they never get a button.
            switch (vendorType)
            {
                case SerialServoEnum.EVendorID.CALLENO:
                    servoInfo.szName = "CALLENO";
                    m_ServoInfoList.Add(vendorType, servoInfo);
                    break;
                // Extend variants get the same name as their base model, so two entries can share
                // one caption, and m_RadioBtnVendor is what tells them apart.
                case SerialServoEnum.EVendorID.CALLENO_Extend:
                case SerialServoEnum.EVendorID.CALLENO_V2:
                    servoInfo.szName = "CALLENO_V2";
                    m_ServoInfoList.Add(vendorType, servoInfo);
                    break;
                case SerialServoEnum.EVendorID.YASKAWA_SIGMA_5_Extend:
                case SerialServoEnum.EVendorID.YASKAWA_SIGMA_5:
                    servoInfo.szName = "YASKAWA_SIGMA_5";
                    m_ServoInfoList.Add(vendorType, servoInfo);
                    break;
                case SerialServoEnum.EVendorID.YASKAWA_SIGMA_7S_Extend:
                case SerialServoEnum.EVendorID.YASKAWA_SIGMA_7S:
                    servoInfo.szName = "YASKAWA_SIGMA_7S";
                    m_ServoInfoList.Add(vendorType, servoInfo);
                    break;
                case SerialServoEnum.EVendorID.YASKAWA_SIGMA_M_Extend:
                case SerialServoEnum.EVendorID.YASKAWA_SIGMA_M:
                    servoInfo.szName = "YASKAWA_SIGMA_M";
                    m_ServoInfoList.Add(vendorType, servoInfo);
                    break;
                case SerialServoEnum.EVendorID.EVendor_3rd_PARTY_Extend:
                case SerialServoEnum.EVendorID.EVendor_3rd_PARTY:
                    servoInfo.szName = "3rd_PARTY";
                    m_ServoInfoList.Add(vendorType, servoInfo);
                    break;
                case SerialServoEnum.EVendorID.EVendor_DELTA_ECAT_A2E:
                    servoInfo.szName = "DELTA_A2E";
                    m_ServoInfoList.Add(vendorType, servoInfo);
                    break;
                case SerialServoEnum.EVendorID.EVendor_PANASONIC_A5B:
                    servoInfo.szName = "PANASONIC_A5B";
                    m_ServoInfoList.Add(vendorType, servoInfo);
                    break;
                case SerialServoEnum.EVendorID.EVednor_PANASONIC_A6B:
                    servoInfo.szName = "PANASONIC_A6B";
                    m_ServoInfoList.Add(vendorType, servoInfo);
                    break;
                case SerialServoEnum.EVendorID.EVednor_PANASONIC_A6N:
                    servoInfo.szName = "PANASONIC_A6N";
                    m_ServoInfoList.Add(vendorType, servoInfo);
                    break;
                case SerialServoEnum.EVendorID.MITSUBISHI_ECAT_J4:
                    servoInfo.szName = "MITSUBISHI_J4";
                    m_ServoInfoList.Add(vendorType, servoInfo);
                    break;
                case SerialServoEnum.EVendorID.MITSUBISHI_ECAT_J3:
                case SerialServoEnum.EVendorID.CALLENO_Virtual:
				case SerialServoEnum.EVendorID.EVendorID_YASKAWA_SIGMA_Generic:
                case SerialServoEnum.EVendorID.EVendor_Invalid:
                default:
                    break;
            }
        }

        /// <summary>
        /// Joins names with ", " and adds a line break before every seventh following name: A to H
        /// give "A, B, C, D, E, F, G, " then a newline and "H". An empty list gives an empty
        /// string.
        /// </summary>
        private string GetUsedAxis(List<string> szAxisList)
        {
            string szUsedAxis = "";
            string szSplitKeyWord = ", ";
            for (int i = 0; i < szAxisList.Count; ++i)
            {
                if (i > 0)
                {
                    szUsedAxis += szSplitKeyWord;
                    if (i % 7 == 0)
                    {
                        szUsedAxis += "\n";
                    }
                }
                szUsedAxis += szAxisList[i];
            }
            return szUsedAxis;
        }


        #region Componets
        /// <summary>
        /// Value type holding one vendor's display name and the names of the axes using it, by
        /// group; copies share the same lists.
        /// </summary>
        private struct ServoInfo
        {
            public SerialServoEnum.EVendorID type;
            public string szName;
            public List<string> usedAxes;
            public List<string> usedSPLCA;
            public List<string> usedROT;
        }
        #endregion

    }
}
