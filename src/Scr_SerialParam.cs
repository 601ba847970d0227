/*
 * Shows and edits per-drive serial servo parameters as a table in a browser control, with one
 * table per axis type (normal, PLC, rotary) and per vendor and view (common subset or all).
 * On_Init builds the browser, the popup input and two timers. The one-second background timer
 * waits until any servo group reports ready, then starts PreLoadSchema on a worker thread. That
 * thread loads the driver-info schema lists and title lists, fills the three ParamDescriptorZone
 * arrays, and finally sets m_bTableReady. The switch actions then set m_axisType and
 * m_CurServoParamType, and FillServoParam passes the chosen zone to AxesParamDisplay. An edit goes
 * either straight from the input line or through the popup, and the 200 ms write timer copies the
 * committed value back into the browser cell.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using System.IO;
using Calleno.OpenCNC.Threading;
///
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.ParamEnum;
using Calleno.MMICommon.SerialParamDef;
using Calleno.MMICommon.Authority;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Class for screen /Setting/SerialParam
    /// </summary>
    internal class Scr_SerialParam : ScreenBase
    {
        private const int m_nVersion = 999;

        /// <summary>
        /// Driver-info schema lists, one per axis type. They are static, so every instance of the
        /// screen shares them. ConstructSerialParamSchemaList replaces them wholesale on the
        /// preload thread, and UpdateParamDescriptor searches them for the entry whose VendorID
        /// matches.
        /// </summary>
        private static List<SerialParamSchemaList> m_AxisDriverInfoList = new List<SerialParamSchemaList>();
        private static List<SerialParamSchemaList> m_SPLCADriverInfoList = new List<SerialParamSchemaList>();
        private static List<SerialParamSchemaList> m_RotDriverInfoList = new List<SerialParamSchemaList>();

        #region GUI Response Schema List
        /// <summary>
        /// Parameter title lists filled by UpdateSerialParamTitleList. Each vendor has an
        /// *_ParamAll list with every title and an *_ParamCom list with the common subset. A pair
        /// stays null when no schema entry carries that vendor, and the matching ConstructParam_*
        /// method then returns without building a table.
        /// </summary>
        private List<string> m_YAS_Sigma5_ParamAll = null;
        private List<string> m_YAS_Sigma5_ParamCom = null;

        private List<string> m_YAS_Sigma7S_ParamAll = null;
        private List<string> m_YAS_Sigma7S_ParamCom = null;

        private List<string> m_CALLENO_ParamAll = null;
        private List<string> m_CALLENO_ParamCom = null;

        private List<string> m_CALLENO_V2_ParamAll = null;
        private List<string> m_CALLENO_V2_ParamCom = null;

        private List<string> m_YAS_SigmaM_ParamAll = null;
        private List<string> m_YAS_SigmaM_ParamCom = null;

        /// <summary>
        /// The third-party vendor has only this one full list, which backs the single
        /// CALLENO_3rd_PARTY_ALL table; there is no common view for it.
        /// </summary>
        private List<string> m_SYN_3rd_Party_Param = null;

        private List<string> m_Delta_A2E_ParamAll = null;
        private List<string> m_Delta_A2E_ParamCom = null;

        private List<string> m_Panasonic_A5B_ParamAll = null;
        private List<string> m_Panasonic_A5B_ParamCom = null;

        private List<string> m_Panasonic_A6B_ParamAll = null;
        private List<string> m_Panasonic_A6B_ParamCom = null;

        private List<string> m_Panasonic_A6N_ParamAll = null;
        private List<string> m_Panasonic_A6N_ParamCom = null;

        private List<string> m_Mitsu_ECAT_ParamAll = null;
        private List<string> m_Mitsu_ECAT_ParamCom = null;
        #endregion        

        /// <summary>
        /// Indexes the three ParamDescriptorZone arrays. Each vendor has a _COM/_ALL pair, and
        /// DoShowComParam and DoShowAllParam switch within a pair. COUNT sizes the arrays, so any
        /// new member must be declared before COUNT, or it would index past their end.
        /// </summary>
        private enum ServoParamType
        {
            YAS_Sigma5_COM = 0,
            YAS_Sigma5_ALL,
            YAS_Sigma7S_COM,
            YAS_Sigma7S_ALL,
            CALLENO_COM,
            CALLENO_ALL,
            YAS_SigmaM_COM,
            YAS_SigmaM_ALL,
            CALLENO_3rd_PARTY_ALL,
            DELTA_A2E_COM,
            DELTA_A2E_ALL,
            PANASONIC_A5B_COM,
            PANASONIC_A5B_ALL,
            CALLENO_V2_COM,
            CALLENO_V2_ALL,
            PANASONIC_A6N_COM,
            PANASONIC_A6N_ALL,
            PANASONIC_A6B_COM,
            PANASONIC_A6B_ALL,
            MITSU_COM,
            MITSU_ALL,
            COUNT
        };
        // .k file flag
        private static byte[] m_bySignHead = new byte[] { 0xFF, 0x1D, 0xDB, 0x07, 0x04, 0x1D, 0x00, 0x00 };

        /// <summary>
        /// Runs every 200 ms once an edit has been committed. CParamWrite_Tick keeps it running
        /// while the display reports status 2 and stops it on any other status.
        /// </summary>
        private Timer m_CTimeParamWrite;
        /// <summary>
        /// Polls every second, starting in On_Init. CBackgnd_Tick disables it once a servo group is
        /// ready, right before it starts the preload thread, so the thread is started once.
        /// </summary>
        private Timer m_CTimeBackgnd;

        /// <summary>
        /// Tables per axis type, indexed by (int)ServoParamType. A slot stays null until
        /// PreLoadSchema builds it, and it stays null for good when the protocol check of that
        /// vendor's ConstructParam_* method fails.
        /// </summary>
        private ParamDescriptorZone[] m_AxisParamInfo = new ParamDescriptorZone[(int)ServoParamType.COUNT];
        private ParamDescriptorZone[] m_SPLCAParamInfo = new ParamDescriptorZone[(int)ServoParamType.COUNT];
        private ParamDescriptorZone[] m_RotParamInfo = new ParamDescriptorZone[(int)ServoParamType.COUNT];

        /// <summary>
        /// When true, the next FillServoParam jumps to the first parameter and then clears the
        /// flag. Every action that changes the shown table sets it first.
        /// </summary>
        private bool m_bFirstShow = true;

        private AxesParamDisplay m_ServoDisplay;
        private OCBrowser m_ocbServoParam;

        //ref to /Setting/Maintenance
        private MMI_Thread m_PreLoadThread;
        /// <summary>
        /// Runs ShowLoadProgress. InitialSerialParamSetting creates it only while the tables are
        /// not ready and the field is null, and ReleaseWorkingThreads joins it and clears it.
        /// </summary>
        private MMI_Thread m_ProgressThread;
        /// <summary>
        /// Set on the progress thread and read by the preload thread. The preload thread updates
        /// the box only when this field is non-null, so progress reporting is skipped when no box
        /// was opened.
        /// </summary>
        private Frm_ProgressBox m_progressbar;
        /// <summary>
        /// Set only as the last step of PreLoadSchema. Until then DoSwitchSerialParam returns after
        /// starting the progress display, without changing the table.
        /// </summary>
        private bool m_bTableReady = false;

        //MMI-000219    No Response when press "A->" button 
        private String m_szParamNo = string.Empty;

        //input box with bit truncate
        private Scr_TuningInput m_scrPopupInput;

        //Serial Servo Update
        private ServoParamType m_CurServoParamType;

        /// <summary>
        /// Read once when the field is initialised. It decides which vendor ID each
        /// ConstructParam_* method and GetCurrentVendor pick: the same servo maps to a different
        /// EVendorID under Mechatrolink3 than under Mechatrolink.
        /// </summary>
        private SerialServoEnum.EProtocol m_Protocol = Machine.SerialServo.Protocol;

        //For getting driver info schema
        private SerialServoEnum.AxisType m_axisType;
        /// <summary>
        /// Constructor, initial the machine setting schema file
        /// </summary>
        public Scr_SerialParam() : base()
        {  
            // ScreenName doubles as the help file name. SubScreenHide restores m_szHelpFile to it
            // after SubScreenShow clears it.
            ScreenName = "SerialParam";
            m_szHelpFile = ScreenName;
            LoadScreen();
            
            InitFenuActionDic();
        }

        /// <summary>
        /// Hide screen function triggered by caller
        /// </summary>
        protected override void On_Hide(object sender, ActionEventArgs e)
        {
            // Hiding this screen also hides the popup input, so it does not stay open over the
            // next screen.
            m_scrPopupInput.setScreenHide();
        }

        /// <summary>
        /// To handle screen logical
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        protected internal override void On_KeyDown(object sender, KeyEventArgs e)
        {
		    // While the popup is visible it takes every key exclusively; neither the table nor the
		    // base screen sees the key.
		    if (m_scrPopupInput.Visible)
            {
                m_scrPopupInput.On_KeyDown(sender, e);
                return;
            }

            if (m_ServoDisplay != null)
            {
                // The parameter display handles the key first, and only keys it leaves unhandled
                // reach the base screen's handling.
                m_ServoDisplay.OnKeyDown(e);
                
                if (e.Handled)
                    return;
            }

            base.On_KeyDown(sender, e);
        }

        /// <summary>
        /// Set focus to default component
        /// </summary>
        protected internal override void SetChildFocus()
        {
            // Focus goes to the popup while it is shown, and to the table otherwise.
            if (m_scrPopupInput.Visible == false)
            {
                if (this.m_ServoDisplay != null)
                    this.m_ServoDisplay.Focus();
            }
            else
                m_scrPopupInput.SetChildFocus();
        }

        /// <summary>
        /// Process the action from browser
        /// </summary>
        /// <param name="sender">Browser that raise the event</param>
        /// <param name="e">The action</param>
        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            int nInput;
            ParamDescriptor pd;
            switch (e.Action)
            {
            //For bit truncate input
            case "DoInputOK":            
                // The popup is hidden and focus is restored before its value is read; the value
                // stays readable after hiding.
                SwitchScreen(this, e.Action);
                nInput = m_scrPopupInput.GetValue();
                // A value of -99999999 from GetValue makes the handler return without writing
                // anything or starting the write timer.
                if (nInput == -99999999)
                    return;

                // The value is written into the current parameter descriptor. The write timer then
                // copies the display's current value into the browser cell once the display
                // reports its status.
                pd = m_ServoDisplay.GetCurrentParamDescriptor();
                pd.Value = nInput;
                m_CTimeParamWrite.Enabled = true;
                break;

            //For bit truncate input
            case "DoInputCancel":            
                SwitchScreen(this, e.Action);
                // Cancel refills the table from the descriptors, which brings back the values that
                // were shown before the popup opened.
                FillServoParam();
                break;
            
            default:
                // Any other action is passed to the popup only while it is visible; otherwise it
                // is dropped here.
                if (m_scrPopupInput.Visible)
                    m_scrPopupInput.ProcessAction(sender, e);             
                break;
            }
        }
        
        /// <summary>
        /// Initial the screen component.
        /// </summary>
        protected override void On_Init()
        {
            //add for input with bit truncate
            m_scrPopupInput = new Scr_TuningInput();

            // The browser fills the whole screen. OnResize keeps it matched to the client
            // rectangle, and its focus, hint and edit-request events feed the handlers further
            // below.
            m_ocbServoParam = new OCBrowser();
            this.AddBrowserControlIntoScreen(m_ocbServoParam);
            m_ocbServoParam.ScreenStretchType = (int)MMIConfig.ScreenStretchType;
            m_ocbServoParam.Size = new System.Drawing.Size(this.Width, this.Height);
            m_ocbServoParam.Text = "OCB_ServoParam";

            m_ocbServoParam.OnFocusChanged += new OCBrowser.BrowserEventHandler(OCB_ServoParam_OnFocusChanged);
            m_ocbServoParam.OnHintChanged += new OCBrowser.HintChangedEventHandler(OCB_ServoParam_OnHintChanged);
            m_ocbServoParam.OnRequestEdit += new OCBrowser.RequestEditEventHandler(OCB_ServoParam_OnRequestEdit);
            m_ocbServoParam.BringToFront();

            //init bit truncate input UI
            m_scrPopupInput.Location = ReLayout.Point(195, 100);
            // Location and size go through ReLayout, which scales them to the screen. The popup
            // stays hidden until SwitchScreen receives DoShowInput.
            m_scrPopupInput.Size = ReLayout.Size(410, 360);  
            m_scrPopupInput.Visible = false;
            m_scrPopupInput.DoPutHint += TuningInput_DoPutHint;

            // Created disabled. The edit handlers enable it after a value has been set on the
            // display.
            m_CTimeParamWrite = new Timer();
            m_CTimeParamWrite.Enabled = false;
            m_CTimeParamWrite.Interval = 200;
            m_CTimeParamWrite.Tick += new EventHandler(CParamWrite_Tick);

            // Enabled only at the end of On_Init, after m_PreLoadThread exists, because the first
            // tick that finds a ready group calls Start on that thread.
            m_CTimeBackgnd = new Timer();
            m_CTimeBackgnd.Interval = 1000;
            m_CTimeBackgnd.Tick += new EventHandler(CBackgnd_Tick);

            // The display reads the main table layout XML and drives the browser cells. ParamInfo
            // is assigned to it later by FillServoParam.
            m_ServoDisplay = new AxesParamDisplay(Paths.Res.RePath(string.Format("Screen\\SerialParam\\Brw_SerialParam_main.xml")), m_ocbServoParam);

            Controls.Add(m_scrPopupInput);
            // Created here but not started; CBackgnd_Tick starts it once any servo group is ready.
            m_PreLoadThread = new MMI_Thread(PreLoadSchema);  
            m_CTimeBackgnd.Enabled = true;
        }

        /// <summary>
        /// Do something when shown.
        /// </summary>
        protected override void On_Show()
        {
            // Joins the progress thread and drops the thread references before the table is
            // filled. On a first show with no switch action yet, m_CurServoParamType still holds
            // its default value 0, which is YAS_Sigma5_COM.
            ReleaseWorkingThreads();
            FillServoParam();
        }

        protected override void OnResize(EventArgs e)
        {
            // Guarded because the browser exists only after On_Init. Resizing follows the client
            // rectangle rather than the full control size.
            Rectangle rt = GetClientRect();

            if (m_ocbServoParam != null)
            {
                m_ocbServoParam.Location = new Point(rt.X, rt.Y);
                m_ocbServoParam.Size = new Size(rt.Width, rt.Height);
            }

            base.OnResize(e);
        }
        /// <summary>
        /// Initial the action relation mapping table,
        /// if the action is not comes from child screen or browser,
        /// Raise NotResponse event
        /// </summary>
        private void InitFenuActionDic()
        {
            // The three axis-type actions share one handler, which tells them apart by e.Action.
            AddAction("DoSwitchAxisSerialParam", DoSwitchSerialParam);
            AddAction("DoSwitchSPLCASerialParam", DoSwitchSerialParam);
            AddAction("DoSwitchRotSerialParam", DoSwitchSerialParam);
            AddAction("DoShowComParam", DoShowComParam);
            AddAction("DoShowAllParam", DoShowAllParam);
            AddAction("DoSaveParam", DoSaveParam);
            AddAction("DoShowSerialResetSelect", DoShowSerialResetSelect);
        }
        
        /// <summary>
        /// Preload schema in lan module
        /// </summary>
        private void PreLoadSchema()
        {
            // Runs on m_PreLoadThread. nRange starts at 10, the value ShowLoadProgress first
            // shows, and rises by one per 1.5-second poll while the schema is not ready, stopping
            // at 99. For example, five polls with the box open leave the bar at 15.
            int nRange = 10;
            while (!Machine.SerialServo.isSchemaReady)
            {
                if (m_progressbar != null && nRange < 99)
                {
                    nRange++;
                    m_progressbar.Update(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"),
                                            nRange);
                }
                MMI_Thread.Sleep(1500);
            }

            // The schema lists and title lists must be loaded before the ConstructParam_* calls,
            // because each of those calls reads the title fields that this step fills.
            ConstructSerialParamSchemaList();

            //To present all screen display setting.
            ConstructParam_Sigma5();

            // The progress values 40, 60, 80 and 100 are fixed steps after the vendor groups; they
            // do not measure the work done.
            if (m_progressbar != null)
                m_progressbar.Update(string.Format("{0}: {1}", ResMap.Lookup("MMI::SerialServo::UpdateSerialTable"),
                                                    "YAS_Sigma5"),
                                    40);

            ConstructParam_Sigma7S();

            if (m_progressbar != null)
                m_progressbar.Update(string.Format("{0}: {1}", ResMap.Lookup("MMI::SerialServo::UpdateSerialTable"),
                                                    "YAS_Sigma7S"),
                                    60);

            ConstructParam_Calleno();
            ConstructParam_Calleno_V2();

            if (m_progressbar != null)
                m_progressbar.Update(string.Format("{0}: {1}", ResMap.Lookup("MMI::SerialServo::UpdateSerialTable"),
                                                    "Calleno"),
                                    80);

            ConstructParam_SigmaM();
            ConstructParam_3rdParty();

            ConstructParam_Delta_A2E();
            ConstructParam_Pana_A5B();
            ConstructParam_Pana_A6B();
            ConstructParam_Pana_A6N();      //MMI-000321 Add Panasonic A6N

            ConstructParam_Mitsu_ECAT();   //MMI-000320 Add Mitsubishi ECAT


            if (m_progressbar != null)
                m_progressbar.Update(ResMap.Lookup("MMI::SerialServo::FinishUpdateSerialTable"), 100);

            // Set last, so that a switch action never sees the flag true while the tables are
            // still being built.
            m_bTableReady = true;
        }

        /// <summary>
        /// Show the loading progress at boot up
        /// </summary>
        private void ShowLoadProgress()
        {
            // Runs on m_ProgressThread. Application.Run blocks that thread in the form's message
            // loop, so the Join in ReleaseWorkingThreads returns only after that loop ends.
            m_progressbar = new Frm_ProgressBox();
            m_progressbar.ControlBox = false;
            m_progressbar.Update(ResMap.Lookup("MMI::SerialServo::UpdateSerialData"), 10);
            m_progressbar.Activate();
            Application.Run(m_progressbar);
        }

        /// <summary>
        /// Switch screen
        /// </summary>
        /// <param name="sender">action caller</param>
        /// <param name="szScreenName">action</param>
        private void SwitchScreen(Object sender, string szScreenName)
        {
            // DoShowInput shows the popup and returns. DoInputOK and DoInputCancel hide it and
            // give focus back to the table. Any other name does nothing.
            switch (szScreenName)
            {
                default: break;

                //For tuning input screen
                case "DoShowInput": SubScreenShow(m_scrPopupInput); return;
                case "DoInputOK":
                case "DoInputCancel": SubScreenHide(m_scrPopupInput); SetChildFocus(); break;
           }
        }

        /// <summary>
        /// Do the action of switch to different serial param
        /// </summary>
        /// <param name="sender">Action Caller</param>
        /// <param name="e">Action data</param>
        private void DoSwitchSerialParam(object sender, ActionEventArgs e)
        {
            // Runs before the readiness check, so the first press on a serial-servo machine opens
            // the progress box and changes the function menu. When the tables are not ready yet,
            // the action must be pressed again after loading ends.
            InitialSerialParamSetting();
            if (m_bTableReady == false)
                return;

            string szServoName;
            switch (e.Action)
            {
            default: return;
            // Maps each of the three actions to the axis type whose tables and servo info are used
            // from here on.
            case "DoSwitchAxisSerialParam": m_axisType = SerialServoEnum.AxisType.Axis; break;
            case "DoSwitchSPLCASerialParam": m_axisType = SerialServoEnum.AxisType.PLC; break;
            case "DoSwitchRotSerialParam": m_axisType = SerialServoEnum.AxisType.ROT; break;
            }

            // The vendor comes from the menu screen's selection. A vendor ID and its Mechatrolink
            // vendor alias map to the same _COM table. An unlisted vendor returns here, but
            // m_axisType has already been updated by then.
            switch (Scr_SerialParamMenu.SelectedServoType)
            {
            case SerialServoEnum.EVendorID.YaskawaSigma5: 
            case SerialServoEnum.EVendorID.MechatrolinkVendor1:                 
                m_CurServoParamType = ServoParamType.YAS_Sigma5_COM; 
                szServoName = "Yaskawa Sigma 5";
                break;

            case SerialServoEnum.EVendorID.YaskawaSigma7S:
            case SerialServoEnum.EVendorID.MechatrolinkVendor3:
                m_CurServoParamType = ServoParamType.YAS_Sigma7S_COM;    
                szServoName = "Yaskawa Sigma 7S";
                break;

            case SerialServoEnum.EVendorID.Calleno: 
                m_CurServoParamType = ServoParamType.CALLENO_COM; 
                szServoName = "Calleno";
                break;

            case SerialServoEnum.EVendorID.EcatCalleno: 
            case SerialServoEnum.EVendorID.MechatrolinkVendor2:
                m_CurServoParamType = ServoParamType.CALLENO_V2_COM; 
                szServoName = "Calleno";
                break;

            case SerialServoEnum.EVendorID.YaskawaSigmaM: 
            case SerialServoEnum.EVendorID.MechatrolinkVendor5:
                m_CurServoParamType = ServoParamType.YAS_SigmaM_COM; 
                szServoName = "Yaskawa Sigma M";
                break;

            case SerialServoEnum.EVendorID.Calleno3rdParty: 
            case SerialServoEnum.EVendorID.MechatrolinkVendor7:
                // The third-party vendor starts on its only table, the _ALL one, and its common,
                // all and default buttons are hidden.
                m_CurServoParamType = ServoParamType.CALLENO_3rd_PARTY_ALL;
                szServoName = "3rd Party";
                HideButton_3rdParty();
                break;

            case SerialServoEnum.EVendorID.DeltaA2E: 
                m_CurServoParamType = ServoParamType.DELTA_A2E_COM; 
                szServoName = "Delta A2-E";
                break;

            case SerialServoEnum.EVendorID.PanasonicA5B:
                m_CurServoParamType = ServoParamType.PANASONIC_A5B_COM; 
                szServoName = "Panasonic A5B";
                break;

            case SerialServoEnum.EVendorID.PanasonicA6B:
                m_CurServoParamType = ServoParamType.PANASONIC_A6B_COM;
                szServoName = "Panasonic A6B";
                break;

            case SerialServoEnum.EVendorID.PanasonicA6N:
                m_CurServoParamType = ServoParamType.PANASONIC_A6N_COM;
                szServoName = "Panasonic A6N";
                break;

            case SerialServoEnum.EVendorID.MitsubishiJ4:
                m_CurServoParamType = ServoParamType.MITSU_COM;
                szServoName = "Mitsubishu J4";
                break;

            default: return;
            }

            // The order matters. The first-show flag must be set before FillServoParam so that the
            // table jumps to its first row, and the buttons and title are updated after the table
            // has been filled.
            m_bFirstShow = true;
            RaiseSwitchScreen();
            FillServoParam();
            SetComponentProperty();
            SetTitle(szServoName);
        }
        /// <summary>
        /// Show table display
        /// </summary>
        /// <param name="sender">Action Caller</param>
        /// <param name="e">Action data</param>
        private void DoShowComParam(object sender, EventArgs e)
        {
            // Either half of a vendor's pair maps to its _COM member. The third-party type and any
            // other value fall through unchanged, and the current table is then shown again from
            // its first row.
            switch (m_CurServoParamType)
            {
            case ServoParamType.YAS_Sigma5_COM:
            case ServoParamType.YAS_Sigma5_ALL:
                m_CurServoParamType = ServoParamType.YAS_Sigma5_COM;
                break;

            case ServoParamType.YAS_Sigma7S_COM:
            case ServoParamType.YAS_Sigma7S_ALL:
                m_CurServoParamType = ServoParamType.YAS_Sigma7S_COM;
                break;

           case ServoParamType.CALLENO_COM:
            case ServoParamType.CALLENO_ALL:
                m_CurServoParamType = ServoParamType.CALLENO_COM;
                break;

           case ServoParamType.CALLENO_V2_COM:
           case ServoParamType.CALLENO_V2_ALL:
               m_CurServoParamType = ServoParamType.CALLENO_V2_COM;
               break;

            case ServoParamType.YAS_SigmaM_COM:
            case ServoParamType.YAS_SigmaM_ALL:
                m_CurServoParamType = ServoParamType.YAS_SigmaM_COM;
                break;

            case ServoParamType.DELTA_A2E_COM:
            case ServoParamType.DELTA_A2E_ALL:
                m_CurServoParamType = ServoParamType.DELTA_A2E_COM;
                break;

            case ServoParamType.PANASONIC_A5B_COM:
            case ServoParamType.PANASONIC_A5B_ALL:          //MMI-000271 add panasonic A5B
                m_CurServoParamType = ServoParamType.PANASONIC_A5B_COM;
                break;

            case ServoParamType.PANASONIC_A6B_COM:
            case ServoParamType.PANASONIC_A6B_ALL:          //MMI-000333 add panasonic A6B 
                m_CurServoParamType = ServoParamType.PANASONIC_A6B_COM;
                break;

            case ServoParamType.PANASONIC_A6N_COM:
            case ServoParamType.PANASONIC_A6N_ALL:          //MMI-000321 Add Panasonic A6N
                m_CurServoParamType = ServoParamType.PANASONIC_A6N_COM;
                break;

            case ServoParamType.MITSU_COM:
            case ServoParamType.MITSU_ALL:                  //MMI-000320 Add Mitsubishi ECAT
                m_CurServoParamType = ServoParamType.MITSU_COM;
                break;
            }


            m_bFirstShow = true;
            RaiseSwitchScreen();
            FillServoParam();
        }

        /// <summary>
        /// Show table display
        /// </summary>
        /// <param name="sender">Action Caller</param>
        /// <param name="e">Action data</param>
        private void DoShowAllParam(object sender, EventArgs e)
        {
            // Mirror of DoShowComParam: either half of a pair maps to its _ALL member, and other
            // values stay unchanged.
            switch (m_CurServoParamType)
            {
            case ServoParamType.YAS_Sigma5_ALL:
            case ServoParamType.YAS_Sigma5_COM:
                m_CurServoParamType = ServoParamType.YAS_Sigma5_ALL;
                break;

            case ServoParamType.YAS_Sigma7S_ALL:
            case ServoParamType.YAS_Sigma7S_COM:
                m_CurServoParamType = ServoParamType.YAS_Sigma7S_ALL;
                break;

           case ServoParamType.CALLENO_ALL:
            case ServoParamType.CALLENO_COM:
                m_CurServoParamType = ServoParamType.CALLENO_ALL;
                break;

           case ServoParamType.CALLENO_V2_COM:
           case ServoParamType.CALLENO_V2_ALL:
               m_CurServoParamType = ServoParamType.CALLENO_V2_ALL;
               break;

            case ServoParamType.YAS_SigmaM_ALL:
            case ServoParamType.YAS_SigmaM_COM:
                m_CurServoParamType = ServoParamType.YAS_SigmaM_ALL;
                break;

            case ServoParamType.DELTA_A2E_COM:
            case ServoParamType.DELTA_A2E_ALL:
                m_CurServoParamType = ServoParamType.DELTA_A2E_ALL;
                break;

            case ServoParamType.PANASONIC_A5B_COM:
            case ServoParamType.PANASONIC_A5B_ALL:              //MMI-000271 add panasonic A5B
                m_CurServoParamType = ServoParamType.PANASONIC_A5B_ALL;
                break;

            case ServoParamType.PANASONIC_A6N_COM:
            case ServoParamType.PANASONIC_A6N_ALL:              //MMI-000321 Add Panasonic A6N
                m_CurServoParamType = ServoParamType.PANASONIC_A6N_ALL;
                break;

            case ServoParamType.PANASONIC_A6B_COM:
            case ServoParamType.PANASONIC_A6B_ALL:              //MMI-000333 add panasonic A6B 
                m_CurServoParamType = ServoParamType.PANASONIC_A6B_ALL;
                break;
            //MMI-000320 Add Mitsubishi ECAT
            case ServoParamType.MITSU_COM:
            case ServoParamType.MITSU_ALL:
                m_CurServoParamType = ServoParamType.MITSU_ALL;
                break;
            }

            m_bFirstShow = true;
            RaiseSwitchScreen();
            FillServoParam();
        }

        /// <summary>
        /// Save Parameter
        /// </summary>
        /// <param name="sender">Action Caller</param>
        /// <param name="e">Action data</param>
        private void DoSaveParam(object sender, EventArgs e)
        {
            // Collects the IDs of every axis of the current axis type whose vendor equals the
            // vendor of the shown table. Saving runs only when at least one ID was found. A
            // success message appears only for EParamSaveResult.Success; any other result shows
            // nothing.
            List<int> nIDs = new List<int>();
            Machine.SerialServo.AxisInfo tAxisInfo;
            SerialServoEnum.EVendorID nVendorID = GetCurrentVendor();
            bool option = false;

            IServoInfo servoinfos = Machine.SerialServo.GetServoInfo(this.m_axisType);
            for (int j = 0; j < servoinfos.GetNumOfSerialServo() ; ++j)
            {
                    tAxisInfo = servoinfos.GetAxisInfo(j);
                    if (tAxisInfo.VendorID == nVendorID)
                        nIDs.Add(tAxisInfo.nAxisID);
            }

            if (nIDs.Count > 0){
                if (servoinfos.SaveSerialParam(nIDs, option) == SerialServoEnum.EParamSaveResult.Success)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::SerialServo::ParamSaveSuccess"));
                }
			}	
        }

        /// <summary>
        /// Show Serial Reset Confirm Screen
        /// </summary>
        /// <param name="sender">Action Caller</param>
        /// <param name="e">Action data</param>
        private void DoShowSerialResetSelect(object sender, EventArgs e)
        {
            // Raises the reset-confirm action that matches the current axis type. Any other axis
            // type raises nothing.
            switch (m_axisType)
            {
                case SerialServoEnum.AxisType.Axis:
                    RaiseBrowserAction(this, new ActionEventArgs("DoResetSerialNormal"));
                    break;
                case SerialServoEnum.AxisType.PLC:
                    RaiseBrowserAction(this, new ActionEventArgs("DoResetSerialPLC"));
                    break;
                case SerialServoEnum.AxisType.ROT:
                    RaiseBrowserAction(this, new ActionEventArgs("DoResetSerialROT"));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Event of Param Write
        /// </summary>
        /// <param name="sender">Event Source</param>
        /// <param name="e">Action Data</param>
        private void CParamWrite_Tick(object sender, EventArgs e)
        {
            // Status 2 returns early and leaves the timer running, so the check repeats every 200
            // ms. Any other status stops the timer. Status 1 also copies the display's current
            // value into the cell named by m_szParamNo; for example, a focused component "Pn100"
            // receives the value through property "Pn100.Value".
            int nParamStatus = m_ServoDisplay.GetParamStatus();
            string szParamNo = string.Empty;
            if (nParamStatus == 2)
                return;

            m_CTimeParamWrite.Enabled = false;
            if (nParamStatus == 1)
            {
                szParamNo = m_szParamNo;
                m_ocbServoParam.ComponentProperty[szParamNo + ".Value"] = m_ServoDisplay.GetCurrentParam();
            }  
        }

        /// <summary>
        /// Event of page switch
        /// </summary>
        /// <param name="sender">Event Source</param>
        /// <param name="e">Action Data</param>
        private void CBackgnd_Tick(object sender, EventArgs e)
        {
            // Runs every second until the flow is ready. The three buttons follow CNC axis
            // readiness. The auto-tuning check runs after them, so it can enable
            // AdjustTuningApplication even when the axes are not ready.
            bool bNCReady = Machine.SerialServo.isCncAxisReady;
            if(bNCReady)
            {
                SetFenuButton("AdjustTuningApplication", EBtn.Enable);
                SetFenuButton("NormalAxisInfo", EBtn.Enable);
                SetFenuButton("SpindleInfo", EBtn.Enable);
            }
            else
            {
                SetFenuButton("AdjustTuningApplication", EBtn.Disable);
                SetFenuButton("NormalAxisInfo", EBtn.Disable);
                SetFenuButton("SpindleInfo", EBtn.Disable);
            }

			bool bCanAutoTuning = Machine.SerialServo.isEnableAutoTuning;
			if (bCanAutoTuning)
				SetFenuButton("AdjustTuningApplication", EBtn.Enable);
			
			IServoInfo SPLCAServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.PLC);
			IServoInfo RotServoInfo = Machine.SerialServo.GetServoInfo(SerialServoEnum.AxisType.ROT);

            // The bool | operator evaluates all three readiness values, and the result is true
            // when any one of the normal axes, PLC axes or rotary axes is ready.
            bool bFlowReady = (bNCReady 
				| (SPLCAServoInfo.isReady() 
				| RotServoInfo.isReady()));

            if (!bFlowReady)
                return;

            // The timer is stopped before Start is called, so later ticks cannot start the preload
            // thread a second time.
            m_CTimeBackgnd.Enabled = false;
            SetFenuButton("SerialTunning", EBtn.Enable);

            m_PreLoadThread.Start();
        }
        /// <summary>
        /// put hint event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TuningInput_DoPutHint(object sender, HintEventArgs e)
        {
            // Hints from the popup are passed to the screen's hint line.
            RaisePutHint(null, e);
        }

        /// <summary>
        /// Event of Param page Focus changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OCB_ServoParam_OnFocusChanged(object sender, OCBrowser.BrowserEventArgs e)
        {
            // The component name is stored so that CParamWrite_Tick knows which cell to update
            // after a popup edit.
            if (m_ServoDisplay == null) return;

            m_ServoDisplay.OnFocusChanged(e);
            //MMI-000219    No Response when press "A->" button 
            m_szParamNo = e.ComponentName;
        }

        /// <summary>
        /// Event of Hint changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OCB_ServoParam_OnHintChanged(object sender, OCBrowser.HintChangedEventArgs e)
        {
            if (m_ServoDisplay == null) return;

            // The hint text comes from the display's current parameter, not from the browser event
            // data.
            RaisePutHint(null, new HintEventArgs(m_ServoDisplay.OnHintChanged()));
        }

        /// <summary>
        /// Event of Browser Edit mode activation request 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OCB_ServoParam_OnRequestEdit(object sender, OCBrowser.RequestEditEventArgs e)
        {
            // An edit needs the EditSerialTuningParam authority; without it the request is marked
            // handled and nothing changes. An empty input line opens the popup editor. Otherwise
            // the typed text is written straight into the cell and passed on to the display.
            if (null == m_ServoDisplay) return;

            //MMI-000219    No Response when press "A->" button 
            m_szInputLineValue = RaiseReadInputLine();

            if (!AuthoManager.CheckActionValid("EditSerialTuningParam"))
            {
                e.bHandled = true;
                return;
            }
            else if (m_szInputLineValue.Length == 0){
                ShowInputScreen();
            }
            else
            {
                m_ocbServoParam.ComponentProperty[e.ComponentName + ".Value"] = m_szInputLineValue;

                // The value given to the display is read back from the browser property after it
                // was written, not taken from the raw input line.
                string szParam = m_ocbServoParam.ComponentProperty[e.ComponentName + ".Value"];
                m_ServoDisplay.SetCurrentParam(szParam);

                //MMI-000219    No Response when press "A->" button 
                m_szParamNo = e.ComponentName;

                // The request is marked handled only on this path, after the write timer has been
                // started.
                m_CTimeParamWrite.Enabled = true;
                e.bHandled = true;
            }
        }
        
        /// <summary>
        /// Do the serial initial process
        /// </summary>
        private void InitialSerialParamSetting()
        {
            // Does nothing on machines without serial servos. While the tables are not ready, the
            // progress thread starts at most once, because m_ProgressThread stays non-null until
            // ReleaseWorkingThreads clears it.
            if (!Machine.isSerialServo)
				return;

            if ((m_bTableReady == false) && (m_ProgressThread == null))
            {
                m_ProgressThread = new MMI_Thread(ShowLoadProgress);
                m_ProgressThread.Start();
            }

            RaiseChangeFenu("SerialTunning");
        }

        /// <summary>
        /// Construct the full ParamDescriptor
        /// </summary>
        /// <param name="VendorID"></param>
        /// <param name="szArrayList"></param>
        /// <param name="nType"></param>
        private void ConstructParamDescriptor(SerialServoEnum.EVendorID VendorID, string[] szArrayList, int nType)
        {
            // The same vendor and title list is built into three tables, one per axis type, each
            // using that type's driver-info list.
            UpdateParamDescriptor(VendorID, szArrayList, nType, SerialServoEnum.AxisType.Axis, m_AxisDriverInfoList);
            UpdateParamDescriptor(VendorID, szArrayList, nType, SerialServoEnum.AxisType.PLC, m_SPLCADriverInfoList);
            UpdateParamDescriptor(VendorID, szArrayList, nType, SerialServoEnum.AxisType.ROT, m_RotDriverInfoList);
        }

        /// <summary>
        /// Update the ParamDescriptor from driver info
        /// </summary>
        /// <param name="szArrayList"></param>
        private void UpdateParamDescriptor(SerialServoEnum.EVendorID VendorID, string[] szArrayList, 
                                            int nType, SerialServoEnum.AxisType axisType,
                                            List<SerialParamSchemaList> DriverInfoList)
        {
 
            // Builds a grid with one column per axis of this type whose vendor matches, and one
            // row per title. For example, with three axes of which two match, and 40 titles, the
            // grid is 2 by 40. With no matching axis, a zero-column zone is still stored.
            IServoInfo SerialInfo = Machine.SerialServo.GetServoInfo(axisType);
            List<Machine.SerialServo.AxisInfo> axisInfolst = SerialInfo.GetAxisInfoList();

            //add generic type
            List<int> nExistID = new List<int>();
            for (int i = 0; i < axisInfolst.Count; i++)
                if (axisInfolst[i].VendorID == VendorID)
                    nExistID.Add(axisInfolst[i].nAxisID);

            int nIndex = 0;
            // Finds the first schema entry for this vendor. When no entry matches, nIndex stays 0
            // and the first entry of the list is used to load the rows.
            for (int i = 0; i < DriverInfoList.Count; i++)
                if (DriverInfoList[i].VendorID == VendorID)
                {
                    nIndex = i;
                    break;
                }

            EParamType etParamType = EParamType.UnKnown;
            // For an axis type other than the three handled ones, no table is stored.
            switch (axisType)
            {
                case SerialServoEnum.AxisType.Axis:
                    etParamType = EParamType.SerialParam;
                    break;
                case SerialServoEnum.AxisType.PLC:
                    etParamType = EParamType.SerialParam_SPLCA;
                    break;
                case SerialServoEnum.AxisType.ROT:
                    etParamType = EParamType.SerialParam_ROT;
                    break;
                default:
                    return;
            }

            // Each cell loads its parameter info from the vendor's schema entry by title and axis
            // ID. Column titles are the axis names that GetSerialParamTitle resolves.
            ParamDescriptorZone tParamDesc = new ParamDescriptorZone(etParamType, nExistID.Count, szArrayList.Length);
            for (int i = 0; i < nExistID.Count; i++)
            {
                int n = nExistID[i];
                tParamDesc.SetColumnTitle(i, GetSerialParamTitle(axisType, n));

                for(int j = 0; j < szArrayList.Length; j++)
                    tParamDesc[i, j].LoadParamInfo(szArrayList[j], DriverInfoList[nIndex], n);
            }

            SetParamInfoTable(axisType, nType, tParamDesc);
        }

        /// <summary>
        /// Stores the zone in the array of the axis type at index nType, replacing any earlier
        /// table. Other axis types are ignored.
        /// </summary>
        private void SetParamInfoTable(SerialServoEnum.AxisType axisType, int nType, ParamDescriptorZone tParamDescriptor)
        {
            switch (axisType)
            {
                default: break;
                case SerialServoEnum.AxisType.Axis: m_AxisParamInfo[nType] = tParamDescriptor; break;
                case SerialServoEnum.AxisType.PLC: m_SPLCAParamInfo[nType] = tParamDescriptor; break;
                case SerialServoEnum.AxisType.ROT: m_RotParamInfo[nType] = tParamDescriptor; break;
            }    
        }

        /// <summary>
        /// Reads Cnc.AxisVar at [axisType, nID, 5], casts it to int, and looks up a resource key
        /// with a prefix per axis type. For example, a value of 2 for a normal axis looks up
        /// "ASName::ID=2". Other axis types return an empty string.
        /// </summary>
        private string GetSerialParamTitle(SerialServoEnum.AxisType axisType, int nID)
        {
            int nLookupID = 0;

            switch (axisType)
            {
                case SerialServoEnum.AxisType.Axis:
                    nLookupID = (int)Cnc.AxisVar[SerialServoEnum.AxisType.Axis, nID, 5];
                    return ResMap.Lookup("ASName::ID=" + nLookupID.ToString());

                case SerialServoEnum.AxisType.PLC:
                    nLookupID = (int)Cnc.AxisVar[SerialServoEnum.AxisType.PLC, nID, 5];
                    return ResMap.Lookup("SPLCName::ID=" + nLookupID.ToString());

                case SerialServoEnum.AxisType.ROT:
                    nLookupID = (int)Cnc.AxisVar[SerialServoEnum.AxisType.ROT, nID, 5];
                    return ResMap.Lookup("ROTName::ID=" + nLookupID.ToString());
           }   
            return string.Empty;
        }

        /// <summary>
        /// Load the driver info schema lists of all axis types
        /// </summary>
        private void ConstructSerialParamSchemaList()
        {
            // Each list is loaded and its titles are extracted straight away. Because all three
            // passes write the same title fields, a vendor that appears in several lists ends up
            // with the titles from the last list that contains it.
            m_AxisDriverInfoList = DriverInfoAPI.GetDriverInfo(SerialServoEnum.AxisType.Axis);
            UpdateSerialParamTitleList(m_AxisDriverInfoList);

            m_SPLCADriverInfoList = DriverInfoAPI.GetDriverInfo(SerialServoEnum.AxisType.PLC);
            UpdateSerialParamTitleList(m_SPLCADriverInfoList);

            m_RotDriverInfoList = DriverInfoAPI.GetDriverInfo(SerialServoEnum.AxisType.ROT);
            UpdateSerialParamTitleList(m_RotDriverInfoList);
        }

        /// <summary>
        /// Update the parameter title.
        /// </summary>
        /// <param name="SchemaList"></param>
        private void UpdateSerialParamTitleList(List<SerialParamSchemaList> SchemaList)
        {   
            // Each vendor ID and its alias fill the same field pair. Both Calleno variants also
            // have their common list reordered in place by ReArrangeCallenoParam.
            for (int i = 0; i < SchemaList.Count; i++)
            {
                switch (SchemaList[i].VendorID)
                {
                case SerialServoEnum.EVendorID.YaskawaSigma5:
                case SerialServoEnum.EVendorID.MechatrolinkVendor1: 
                    m_YAS_Sigma5_ParamAll = SchemaList[i].GetAllParamTitleList();
                    m_YAS_Sigma5_ParamCom = SchemaList[i].GetCommParamTitleList();
                    break;

                case SerialServoEnum.EVendorID.YaskawaSigma7S:
                case SerialServoEnum.EVendorID.MechatrolinkVendor3:
                    m_YAS_Sigma7S_ParamAll = SchemaList[i].GetAllParamTitleList();
                    m_YAS_Sigma7S_ParamCom = SchemaList[i].GetCommParamTitleList();
                    break;

                case SerialServoEnum.EVendorID.Calleno:
                    m_CALLENO_ParamAll = SchemaList[i].GetAllParamTitleList();
                    m_CALLENO_ParamCom = SchemaList[i].GetCommParamTitleList();
                    ReArrangeCallenoParam(SchemaList[i].VendorID, m_CALLENO_ParamCom);
                    break;

                case SerialServoEnum.EVendorID.EcatCalleno:                  //m_Protocol == 1
                case SerialServoEnum.EVendorID.MechatrolinkVendor2:         //m_Protocol == 2
                    m_CALLENO_V2_ParamAll = SchemaList[i].GetAllParamTitleList();
                    m_CALLENO_V2_ParamCom = SchemaList[i].GetCommParamTitleList();
                    ReArrangeCallenoParam(SchemaList[i].VendorID, m_CALLENO_V2_ParamCom);
                    break;

                case SerialServoEnum.EVendorID.YaskawaSigmaM:
                case SerialServoEnum.EVendorID.MechatrolinkVendor5:
                    m_YAS_SigmaM_ParamAll = SchemaList[i].GetAllParamTitleList();
                    m_YAS_SigmaM_ParamCom = SchemaList[i].GetCommParamTitleList();
                    break;

                case SerialServoEnum.EVendorID.Calleno3rdParty:
                case SerialServoEnum.EVendorID.MechatrolinkVendor7:
                    m_SYN_3rd_Party_Param = SchemaList[i].GetAllParamTitleList();
                    break;

                case SerialServoEnum.EVendorID.DeltaA2E:
                    m_Delta_A2E_ParamAll = SchemaList[i].GetAllParamTitleList();
                    m_Delta_A2E_ParamCom = SchemaList[i].GetCommParamTitleList();
                    break;

                case SerialServoEnum.EVendorID.PanasonicA5B:          //MMI-000271 add Panasonic A5B
                    m_Panasonic_A5B_ParamAll = SchemaList[i].GetAllParamTitleList();
                    m_Panasonic_A5B_ParamCom = SchemaList[i].GetCommParamTitleList();
                    break;

                case SerialServoEnum.EVendorID.PanasonicA6B:          //MMI-000333 add panasonic A6B
                    m_Panasonic_A6B_ParamAll = SchemaList[i].GetAllParamTitleList();
                    m_Panasonic_A6B_ParamCom = SchemaList[i].GetCommParamTitleList();
                    break;

                case SerialServoEnum.EVendorID.PanasonicA6N:          //MMI-000321 add Panasonic A6N
                    m_Panasonic_A6N_ParamAll = SchemaList[i].GetAllParamTitleList();
                    m_Panasonic_A6N_ParamCom = SchemaList[i].GetCommParamTitleList();
                    break;

                case SerialServoEnum.EVendorID.MitsubishiJ4:          //MMI-000320 add Mitsubishi ECAT
                    m_Mitsu_ECAT_ParamAll = SchemaList[i].GetAllParamTitleList();
                    m_Mitsu_ECAT_ParamCom = SchemaList[i].GetCommParamTitleList();
                    break;
                default:
                    break;
                }
            }       
        }

        /// <summary>
        /// To show input screen by mode
        /// </summary>
        private void ShowInputScreen()
        {
            // Returns without showing the popup when there is no display, no current descriptor,
            // or no schema entry for the descriptor's title under the current axis type and
            // vendor.
            if (m_ServoDisplay == null)
                return;
            ParamDescriptor pd = m_ServoDisplay.GetCurrentParamDescriptor();
            if (pd == null)
                return;
			SerialServoEnum.EVendorID vendorID = GetCurrentVendor();
			SerialParamSchemaList stParamSchemaList = DriverInfoAPI.GetDriverInfoByVendorID(m_axisType, vendorID);
            SerialParamSchema schemaParam = stParamSchemaList.GetParamSchema(pd.Title);
            if (schemaParam == null)
                return;
            // Sub-items are counted only when the schema has SubParams; the count is taken from
            // nCount, not from the length of SubParams.
            int nSubItemCount = 0;
            if (schemaParam.SubParams != null)
                nSubItemCount = schemaParam.nCount;

            // The layout is loaded first, because UpdateScreen rebuilds the popup. The input
            // details are set after it, and the popup is shown last.
            ProcessPopupInputXML(nSubItemCount);
            ProcessPopupInputInfo(nSubItemCount, pd, schemaParam);
            SwitchScreen(this, "DoShowInput");
        }

        /// <summary>
        /// get input screen xml file by count of input sub item
        /// </summary>
        /// <param name="nSubItemCount"></param>
        private void ProcessPopupInputXML(int nSubItemCount)
        {
            // A count of 0 selects Input1, more than 4 selects Input2, and 1 to 4 selects Input3.
            // For a count above 0, Repeat="4" in the file text is replaced with the real count;
            // for example, 6 sub-items load Input2 with Repeat="6". Text without Repeat="4" is
            // used unchanged.
            string szXMLFileName = string.Empty;
            if (nSubItemCount == 0)
                szXMLFileName = "Brw_SerialParam_Input1.xml";
            else if (nSubItemCount > 4)
                szXMLFileName = "Brw_SerialParam_Input2.xml";
            else
                szXMLFileName = "Brw_SerialParam_Input3.xml";

            StreamReader srReadXML = new StreamReader(Paths.Res.RePath(string.Format("Screen\\SerialParam\\{0}", szXMLFileName)));
            string szXMLContent = srReadXML.ReadToEnd();
            srReadXML.Close();

            if (nSubItemCount > 0)
            {
                string szRepeatReplace = "Repeat=\"" + Convert.ToString(nSubItemCount) + "\"";
                szXMLContent = szXMLContent.Replace(@"Repeat=""4""", szRepeatReplace);
            }
            m_scrPopupInput.UpdateScreen(szXMLContent, szXMLFileName);
        }

        /// <summary>
        /// Get input item info for each sub item
        /// </summary>
        /// <param name="nSubItemCount"></param>
        /// <param name="PD"></param>
        /// <param name="ParamSchema"></param>
        private void ProcessPopupInputInfo(int nSubItemCount, ParamDescriptor PD, SerialParamSchema ParamSchema)
        {
            Scr_TuningInput.InputScreenType inputScreenType = Scr_TuningInput.InputScreenType.Singal;
            List<InputDetail> InputInfoLst = new List<InputDetail>();
            // Hex display is chosen when the range text contains an H in either case.
            bool bIsHexDisplay = PD.Range.ToUpper().IndexOf("H") >= 0;

            string szTitle = string.Empty;
            string szHintCaption = string.Empty;

            if (nSubItemCount == 0)
            {
                InputDetail detail = new InputDetail();
                if (bIsHexDisplay)
                {
                    szTitle = ResMap.Lookup("MMI::SerialServo::InputPanel") + " -- " + ResMap.Lookup("MMI::SerialServo::HexadecimalType");
                    // A 4-byte parameter shows 8 hex digits, and anything else shows 4. For
                    // example, a value of 255 with nSize 2 shows as "00FF" with the format
                    // "Long:4H".
                    detail.szValue = ParamSchema.nSize == 4 ? ((int)PD.Value).ToString("X8") : ((int)PD.Value).ToString("X4");
                    detail.szFormat = ParamSchema.nSize == 4 ? "Long:8H" : "Long:4H";
                }
                else
                {
                    szTitle = ResMap.Lookup("MMI::SerialServo::InputPanel") + " -- " + ResMap.Lookup("MMI::SerialServo::DecimalType");
                    detail.szValue = PD.Value.ToString();
                    detail.szFormat = "Long";
                }
                detail.szRange = PD.Range;
                detail.szPermission = ParamSchema.szPermission;
                InputInfoLst.Add(detail);
            }
            else
            {
                // Sub-item input is always shown in hex, one field per sub-item.
                inputScreenType = Scr_TuningInput.InputScreenType.Multi;      

                szTitle = ResMap.Lookup("MMI::SerialServo::InputPanel") + " -- " + ResMap.Lookup("MMI::SerialServo::HexadecimalType");
                for (int nSubItemIndex = 0; nSubItemIndex < nSubItemCount; nSubItemIndex++)
                {
                    InputDetail detail = new InputDetail();
                    int nTotalBits = ParamSchema.SubParams[nSubItemIndex].nTotalBits;
                    // nUnit is the number of hex digits, rounded up: 6 bits need 2. The mask keeps
                    // nTotalBits bits starting at nBitStart. For example, 6 bits at start 4 give
                    // the mask 0x3F0, and a value of 0x1234 shows as 0x230 shifted right by 4,
                    // which is "23".
                    int nUnit = nTotalBits / 4 + (nTotalBits % 4 > 0 ? 1 : 0);
                    UInt32 nTrunBit = Convert.ToUInt32(Math.Pow(2, nTotalBits) - 1) << ParamSchema.SubParams[nSubItemIndex].nBitStart;
                    detail.szValue = string.Format("{0:X}", ((int)PD.Value & nTrunBit) >> ParamSchema.SubParams[nSubItemIndex].nBitStart);
                    detail.szFormat = "Long:" + Convert.ToString(nUnit) + "H";
                    detail.szRange = ParamSchema.SubParams[nSubItemIndex].szRange;
                    detail.nBits = nTotalBits;
                    detail.szCaption = ParamSchema.SubParams[nSubItemIndex].szDescription;                
                    detail.szPermission = ParamSchema.szPermission;
                    InputInfoLst.Add(detail);
                }
            }
            m_scrPopupInput.PutTitleString(szTitle);            
            // szHintCaption is passed as the empty string set above.
            m_scrPopupInput.SetInputDetail(InputInfoLst, szHintCaption, inputScreenType);
        }

        /// <summary>
        /// Stop the threads that are used for loading new schema in order to relaunch a new thread to load correspond schema.
        /// </summary>
        private void ReleaseWorkingThreads()
        {
            // Blocks until the progress form's message loop has ended, then drops both references
            // so that a later InitialSerialParamSetting can open a new box.
            if (m_ProgressThread != null)
            {
                m_ProgressThread.Join();
                m_ProgressThread = null;
            }

            if (m_progressbar != null)
                m_progressbar = null;

            // The preload thread reference is dropped only after the background timer has stopped,
            // which means the thread has already been started.
            if (m_PreLoadThread != null && !m_CTimeBackgnd.Enabled)
                m_PreLoadThread = null;
        }

        /// <summary>
        /// Fill servo param data in display
        /// </summary>
        private void FillServoParam()
        {
            // A fresh all-null array is used when m_axisType is not one of the three handled
            // types. Every member except COUNT assigns a slot, and that slot may still be null if
            // its table was never built.
            ParamDescriptorZone[] pdz = new ParamDescriptorZone[(int)ServoParamType.COUNT];
            switch (m_axisType)
            {
                case SerialServoEnum.AxisType.Axis:
                    pdz = m_AxisParamInfo;
                    break;
                case SerialServoEnum.AxisType.PLC:
                    pdz = m_SPLCAParamInfo;
                    break;
                case SerialServoEnum.AxisType.ROT:
                    pdz = m_RotParamInfo;
                    break;
            }
            switch (m_CurServoParamType)
            {
            case ServoParamType.YAS_Sigma5_COM:
            case ServoParamType.YAS_Sigma5_ALL:
            case ServoParamType.YAS_Sigma7S_COM:
            case ServoParamType.YAS_Sigma7S_ALL:
            case ServoParamType.CALLENO_COM:
            case ServoParamType.CALLENO_ALL:
            case ServoParamType.YAS_SigmaM_COM:
            case ServoParamType.YAS_SigmaM_ALL:
            case ServoParamType.CALLENO_3rd_PARTY_ALL:

            //MMI-000271 add panasonic A5B //MMI-000333 add panasonic A6B //MMI-000321 Add Panasonic A6N //MMI-000320 Add Mitsubishi ECAT
            case ServoParamType.DELTA_A2E_COM:
            case ServoParamType.DELTA_A2E_ALL:
            case ServoParamType.PANASONIC_A5B_COM:
            case ServoParamType.PANASONIC_A5B_ALL:
            case ServoParamType.CALLENO_V2_COM:
            case ServoParamType.CALLENO_V2_ALL:
            case ServoParamType.PANASONIC_A6N_COM:
            case ServoParamType.PANASONIC_A6N_ALL:
            case ServoParamType.PANASONIC_A6B_COM:
            case ServoParamType.PANASONIC_A6B_ALL:
            case ServoParamType.MITSU_COM:
            case ServoParamType.MITSU_ALL:                
            
                m_ServoDisplay.ParamInfo = pdz[(int)m_CurServoParamType];
                break;
            }

            // The jump to the first parameter happens only once per table change, so a refill
            // after cancel or after a show keeps the current position.
            if (m_bFirstShow == true)
            {
                m_ServoDisplay.JumpToFirstParam();
                m_bFirstShow = false;
            }

            m_ServoDisplay.Show();
        }

        #region Construct Parameters

        /// <summary>
        /// Yaskawa 5 Parameters 
        /// </summary>
        private void ConstructParam_Sigma5()
        {
            // Builds both tables only when both title lists exist. Under Mechatrolink3 the alias
            // vendor ID is used, under Mechatrolink the direct ID, and under any other protocol no
            // table is built.
            if ((m_YAS_Sigma5_ParamCom == null) || (m_YAS_Sigma5_ParamAll == null))
                return;
			SerialServoEnum.EVendorID nVendorID = SerialServoEnum.EVendorID.Unknown;
			if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink3)
				nVendorID = SerialServoEnum.EVendorID.MechatrolinkVendor1;
			else if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink)
				nVendorID = SerialServoEnum.EVendorID.YaskawaSigma5;
			else
				return;

            ConstructParamDescriptor(nVendorID, m_YAS_Sigma5_ParamCom.ToArray(), (int)ServoParamType.YAS_Sigma5_COM);            
            ConstructParamDescriptor(nVendorID, m_YAS_Sigma5_ParamAll.ToArray(), (int)ServoParamType.YAS_Sigma5_ALL); 
        }

        /// <summary>
        /// Yaskawa 7 Parameters 
        /// </summary>
        private void ConstructParam_Sigma7S()
        {
            // Same rule as Sigma5: both lists are needed, and the protocol picks between the alias
            // ID and the direct vendor ID.
            if ((m_YAS_Sigma7S_ParamCom == null) || (m_YAS_Sigma7S_ParamAll == null))
                return;
			SerialServoEnum.EVendorID nVendorID = SerialServoEnum.EVendorID.Unknown;
			if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink3)
				nVendorID = SerialServoEnum.EVendorID.MechatrolinkVendor3;
			else if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink)
				nVendorID = SerialServoEnum.EVendorID.YaskawaSigma7S;
			else
				return;
            ConstructParamDescriptor(nVendorID, m_YAS_Sigma7S_ParamCom.ToArray(), (int)ServoParamType.YAS_Sigma7S_COM);
            ConstructParamDescriptor(nVendorID, m_YAS_Sigma7S_ParamAll.ToArray(), (int)ServoParamType.YAS_Sigma7S_ALL);    
        }

        /// <summary>
        /// Calleno Parameters
        /// </summary>
        private void ConstructParam_Calleno()
        {
            // Unlike the other vendors, this one is built under every protocol.
            if ((m_CALLENO_ParamCom == null) || (m_CALLENO_ParamAll == null))
                return;

            ConstructParamDescriptor(SerialServoEnum.EVendorID.Calleno, m_CALLENO_ParamCom.ToArray(), (int)ServoParamType.CALLENO_COM);            
            ConstructParamDescriptor(SerialServoEnum.EVendorID.Calleno, m_CALLENO_ParamAll.ToArray(), (int)ServoParamType.CALLENO_ALL);
        }

        private void ConstructParam_Calleno_V2()
        {
            // Mechatrolink3 uses the alias vendor ID and Mechatrolink uses EcatCalleno; any other
            // protocol builds nothing.
            if ((m_CALLENO_V2_ParamCom == null) || (m_CALLENO_V2_ParamAll == null))
                return;
			SerialServoEnum.EVendorID nVendorID = SerialServoEnum.EVendorID.Unknown;
			if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink3)
				nVendorID = SerialServoEnum.EVendorID.MechatrolinkVendor2;
			else if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink)
				nVendorID = SerialServoEnum.EVendorID.EcatCalleno;
			else
				return;
            ConstructParamDescriptor(nVendorID, m_CALLENO_V2_ParamCom.ToArray(), (int)ServoParamType.CALLENO_V2_COM);
            ConstructParamDescriptor(nVendorID, m_CALLENO_V2_ParamAll.ToArray(), (int)ServoParamType.CALLENO_V2_ALL); 
        }

        /// <summary>
        /// Yaskawa M Parameters
        /// </summary>
        private void ConstructParam_SigmaM()
        {
            // Same protocol rule as the other Mechatrolink vendors: the alias ID under
            // Mechatrolink3, the direct ID under Mechatrolink.
            if ((m_YAS_SigmaM_ParamCom == null) || (m_YAS_SigmaM_ParamAll == null))
                return;
			SerialServoEnum.EVendorID nVendorID = SerialServoEnum.EVendorID.Unknown;
			if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink3)
				nVendorID = SerialServoEnum.EVendorID.MechatrolinkVendor5;
			else if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink)
				nVendorID = SerialServoEnum.EVendorID.YaskawaSigmaM;
			else
				return;
			
            ConstructParamDescriptor(nVendorID, m_YAS_SigmaM_ParamCom.ToArray(), (int)ServoParamType.YAS_SigmaM_COM);
            ConstructParamDescriptor(nVendorID, m_YAS_SigmaM_ParamAll.ToArray(), (int)ServoParamType.YAS_SigmaM_ALL);
            
        }

        private void ConstructParam_Delta_A2E()
        {
            if ((m_Delta_A2E_ParamAll == null) || (m_Delta_A2E_ParamCom == null))    
                return;


            // Built only under the EtherCat protocol.
            if (m_Protocol != SerialServoEnum.EProtocol.EtherCat)              //m_Protocol == 3
                return;
        
            ConstructParamDescriptor(  SerialServoEnum.EVendorID.DeltaA2E, m_Delta_A2E_ParamCom.ToArray(), (int)ServoParamType.DELTA_A2E_COM);
            ConstructParamDescriptor(  SerialServoEnum.EVendorID.DeltaA2E, m_Delta_A2E_ParamAll.ToArray(), (int)ServoParamType.DELTA_A2E_ALL);
            
        }

        //MMI-000320 Add Mitsubishi ECAT
        private void ConstructParam_Mitsu_ECAT()
        {
            if ((m_Mitsu_ECAT_ParamAll == null) || (m_Mitsu_ECAT_ParamCom == null))
                return;


            // Built only under the EtherCat protocol.
            if (m_Protocol != SerialServoEnum.EProtocol.EtherCat)      //m_Protocol == 3
                return;

            ConstructParamDescriptor(  SerialServoEnum.EVendorID.MitsubishiJ4, m_Mitsu_ECAT_ParamCom.ToArray(), (int)ServoParamType.MITSU_COM );
            ConstructParamDescriptor(  SerialServoEnum.EVendorID.MitsubishiJ4, m_Mitsu_ECAT_ParamAll.ToArray(), (int)ServoParamType.MITSU_ALL );

        }


        private void ConstructParam_Pana_A5B()
        {
            if ((m_Panasonic_A5B_ParamAll == null) || (m_Panasonic_A5B_ParamCom == null))
                return;

            // Built only under the EtherCat protocol.
            if (m_Protocol != SerialServoEnum.EProtocol.EtherCat)          //m_Protocol == 3
                return;

            ConstructParamDescriptor(  SerialServoEnum.EVendorID.PanasonicA5B, m_Panasonic_A5B_ParamCom.ToArray(), (int)ServoParamType.PANASONIC_A5B_COM);
            ConstructParamDescriptor(  SerialServoEnum.EVendorID.PanasonicA5B, m_Panasonic_A5B_ParamAll.ToArray(), (int)ServoParamType.PANASONIC_A5B_ALL);
        }

        //MMI-000333 add panasonic A6B
        private void ConstructParam_Pana_A6B()
        {
            if ((m_Panasonic_A6B_ParamAll == null) || (m_Panasonic_A6B_ParamCom == null))
                return;


            // Built only under the EtherCat protocol.
            if (m_Protocol != SerialServoEnum.EProtocol.EtherCat)      //m_Protocol == 3
                return;

            ConstructParamDescriptor(  SerialServoEnum.EVendorID.PanasonicA6B, m_Panasonic_A6B_ParamCom.ToArray(), (int)ServoParamType.PANASONIC_A6B_COM );
            ConstructParamDescriptor(  SerialServoEnum.EVendorID.PanasonicA6B, m_Panasonic_A6B_ParamAll.ToArray(), (int)ServoParamType.PANASONIC_A6B_ALL );

        }

        //MMI-000321 Add Panasonic A6N
        private void ConstructParam_Pana_A6N()
        {
            if ((m_Panasonic_A6N_ParamAll == null) || (m_Panasonic_A6N_ParamCom == null))
                return;


            // Built only under the ModbusRtuSlave protocol.
            if (m_Protocol != SerialServoEnum.EProtocol.ModbusRtuSlave)
                return;

            ConstructParamDescriptor(  SerialServoEnum.EVendorID.PanasonicA6N, m_Panasonic_A6N_ParamCom.ToArray(), (int)ServoParamType.PANASONIC_A6N_COM );
            ConstructParamDescriptor(  SerialServoEnum.EVendorID.PanasonicA6N, m_Panasonic_A6N_ParamAll.ToArray(), (int)ServoParamType.PANASONIC_A6N_ALL );

        }

        /// <summary>
        /// 3rd party Parameters
        /// </summary>
        private void ConstructParam_3rdParty()
        {
            // Builds only the single _ALL table, under the Mechatrolink protocols only.
            if (m_SYN_3rd_Party_Param == null)
                return;
			SerialServoEnum.EVendorID nVendorID = SerialServoEnum.EVendorID.Unknown;
			if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink3)
				nVendorID = SerialServoEnum.EVendorID.MechatrolinkVendor7;
			else if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink)
				nVendorID = SerialServoEnum.EVendorID.Calleno3rdParty;
			else
				return;
            ConstructParamDescriptor(nVendorID, m_SYN_3rd_Party_Param.ToArray(), (int)ServoParamType.CALLENO_3rd_PARTY_ALL);
        }

        #endregion

        /// <summary>
        /// some special param need to be up side, arrange here
        /// </summary>
        /// <param name="ParamComm"></param>
        private void ReArrangeCallenoParam(SerialServoEnum.EVendorID VendorID, List<string> ParamComm)
        {
            // Moves one title to the front of the common list, changing it in place, so the field
            // that holds the list sees the new order. For example, ["Fn01","Fn30","Fn02"] becomes
            // ["Fn30","Fn01","Fn02"]. When the title is absent, Remove does nothing and the title
            // is still inserted at index 0.
            switch (VendorID)
            {
                case SerialServoEnum.EVendorID.Calleno:
                    ParamComm.Remove("Fn30");
                    ParamComm.Insert(0, "Fn30");
                    break;
                case SerialServoEnum.EVendorID.EcatCalleno:
                case SerialServoEnum.EVendorID.MechatrolinkVendor2:
                    ParamComm.Remove("PnF40");
                    ParamComm.Insert(0, "PnF40");
                    break;

            }
        }

        //Serial Servo Update
        private SerialServoEnum.EVendorID GetCurrentVendor()
        {
            // Maps the shown table type back to the vendor ID used when it was built, with the
            // same protocol rules. It returns Unknown when the protocol matches none of the
            // branches, for example a Mechatrolink vendor under EtherCat.
            SerialServoEnum.EVendorID nID = SerialServoEnum.EVendorID.Unknown;

            switch (m_CurServoParamType)
            {
            case ServoParamType.YAS_Sigma5_COM:
            case ServoParamType.YAS_Sigma5_ALL:
				if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink3)
                    nID = SerialServoEnum.EVendorID.MechatrolinkVendor1;
				else if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink)
                    nID = SerialServoEnum.EVendorID.YaskawaSigma5;
                break;

            case ServoParamType.YAS_Sigma7S_COM:
            case ServoParamType.YAS_Sigma7S_ALL:
				if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink3)
                    nID = SerialServoEnum.EVendorID.MechatrolinkVendor3;
				else if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink)
					nID = SerialServoEnum.EVendorID.YaskawaSigma7S;
                break;

            case ServoParamType.CALLENO_COM:
            case ServoParamType.CALLENO_ALL:
                nID = SerialServoEnum.EVendorID.Calleno;
                break;

            case ServoParamType.CALLENO_V2_COM:
            case ServoParamType.CALLENO_V2_ALL:
				if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink3)
                    nID = SerialServoEnum.EVendorID.MechatrolinkVendor2;
				else if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink)
					nID = SerialServoEnum.EVendorID.EcatCalleno;
                break;

            case ServoParamType.YAS_SigmaM_COM:
            case ServoParamType.YAS_SigmaM_ALL:
				if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink3)
                    nID = SerialServoEnum.EVendorID.MechatrolinkVendor5;
				else if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink)
					nID = SerialServoEnum.EVendorID.YaskawaSigmaM;
				break;

            case ServoParamType.CALLENO_3rd_PARTY_ALL:
				if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink)
					nID = SerialServoEnum.EVendorID.Calleno3rdParty;
				else if (m_Protocol == SerialServoEnum.EProtocol.Mechatrolink3)
					nID = SerialServoEnum.EVendorID.MechatrolinkVendor7;
                break;

            case ServoParamType.DELTA_A2E_COM:      //MMI-000271 Add new param for Delta A2-E
            case ServoParamType.DELTA_A2E_ALL:
                nID = SerialServoEnum.EVendorID.DeltaA2E;
                break;

            case ServoParamType.PANASONIC_A5B_COM:  //MMI-000271 Add new param for Panasonic A5B
            case ServoParamType.PANASONIC_A5B_ALL:
                nID = SerialServoEnum.EVendorID.PanasonicA5B;
                break;

            case ServoParamType.PANASONIC_A6B_COM:  //MMI-000333 add Panasonic A6B
            case ServoParamType.PANASONIC_A6B_ALL: 
                nID = SerialServoEnum.EVendorID.PanasonicA6B;
                break;

            case ServoParamType.PANASONIC_A6N_COM:  //MMI-000321 Add new param for Panasonic A6N
            case ServoParamType.PANASONIC_A6N_ALL:
                nID = SerialServoEnum.EVendorID.PanasonicA6N;
                break;

            case ServoParamType.MITSU_COM:          //MMI-000320 Add new param for Mitsu ECAT
            case ServoParamType.MITSU_ALL:
                nID = SerialServoEnum.EVendorID.MitsubishiJ4;
                break;

            }
            return nID;
        }
        
        private void SetTitle(string szTitle)
        {
            // The single-element Concat yields the property name of the title label's caption.
            string szComponentName = 
                string.Concat(new string [] { "Lab_SerialServoTypeName.Caption" });
            m_ocbServoParam.ComponentProperty[szComponentName] = szTitle;
        }

        /// <summary>
        /// use repetitive code
        /// </summary>
        private void HideButton_3rdParty()
        {
            // The common, all and default buttons are hidden because the third-party vendor has
            // only one table.
            SetFenuButton("SerialParm_COM", EBtn.Invisible);
            SetFenuButton("SerialParm_ALL", EBtn.Invisible);
            SetFenuButton("DefaultParam", EBtn.Invisible);
        }

        /// <summary>
        /// screen show
        /// </summary>
        private void SubScreenShow(ScreenBase screen)
        {
            // The help file is cleared while the popup is shown; SubScreenHide restores it.
            screen.setScreenShow();
            m_szHelpFile = "";
        }

        /// <summary>
        /// screen hide
        /// </summary>
        private void SubScreenHide(ScreenBase screen)
        {
            // Restores the screen's own help file when the popup closes.
            screen.setScreenHide();
            m_szHelpFile = ScreenName;
        }

        private void SetComponentProperty()
        {
            // AbsoluteHomeSet is visible only for normal axes. The default-parameter and save
            // buttons follow the servo info of the current axis type for the servo type selected
            // in the menu, and the save hint label's Visible text is kept in step with the save
            // button.
            IServoInfo servoinfos = Machine.SerialServo.GetServoInfo(m_axisType);

            if (m_axisType == SerialServoEnum.AxisType.Axis)
                SetFenuButton("AbsoluteHomeSet", EBtn.Visible);
            else
                SetFenuButton("AbsoluteHomeSet", EBtn.Invisible);
            
            if (servoinfos.isDefaultParamButtonEnable(Scr_SerialParamMenu.SelectedServoType))
                SetFenuButton("DefaultParam", EBtn.Enable);
            else
                SetFenuButton("DefaultParam", EBtn.Disable);

            if (servoinfos.isParamSaveButtonVisible(Scr_SerialParamMenu.SelectedServoType))
            {
                SetFenuButton("SerialParm_SAVE", EBtn.Visible);
                m_ocbServoParam.ComponentProperty["Lab_ParamSaveHint.Visible"] = "True";
            }
            else
            {
                SetFenuButton("SerialParm_SAVE", EBtn.Invisible);
                m_ocbServoParam.ComponentProperty["Lab_ParamSaveHint.Visible"] = "False";
            }
        }
    }
};
