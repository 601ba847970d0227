/*
 * Hosts the borderless full-screen background window of the MMI and drives its startup and global
 * event routing. The constructor runs Init.MMI_Phase1, readies the background browser and Fenubar,
 * builds the window from their controls, wires key and CNC event handlers, hands the form to the
 * screen manager and runs Init.MMI_Phase2. The Load event then runs Init.MMI_LastPhase. CNC
 * status, mode, parameter and coordinate events set automatic backup flags and switch the absolute
 * home-set page and the Adjust button on or off. m_mmiState carries hot-key handling between the
 * key events and the screen manager.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

using Calleno.MMICommon;
using Calleno.MMICommon.Install_Backup;
using Calleno.MMICommon.Tools;           //for system disk
using static Calleno.MMICommon.Tools.DiskEnum;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    sealed class FrmBackgnd : System.Windows.Forms.Form
    {
        // Initialize
        //-----------
        public FrmBackgnd()
        {
            // Phase 1 and the browser and Fenubar setup must come before InitializeComponent,
            // because InitializeComponent adds the controls those objects hand out.
            Init.MMI_Phase1();
            Sys.BackgndBrowser.Init();
            Sys.Fenubar.Init();
            SB.WriteMsg("MMI: InitializeComponent()");
            InitializeComponent();

            // KeyPreview makes the form receive key events before the focused child control does,
            // so the handlers below act as window-wide hot keys whichever control has focus.
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(Sys.Fenubar.KeyDown);
            this.KeyUp += new KeyEventHandler(Sys.Fenubar.KeyUp);
            this.KeyDown += new KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            this.KeyUp += new KeyEventHandler(MMIApi.CaptureForm_KeyUp);
            this.KeyDown += new KeyEventHandler(Sys.ScreenSaver.KeyDown);
            this.KeyDown += new KeyEventHandler(Sys.ScreenManager.On_KeyDown);
            // m_mmiState already exists here because field initializers run before the constructor
            // body.
            this.KeyDown +=new KeyEventHandler(m_mmiState.MMIHotKeyProcess);
            m_mmiState.OnHotKeyProcess +=new MMIState.hOnHotKeyProcess(Sys.ScreenManager.RestoreActiveScreenStack);
            this.Load += new EventHandler(this.FrmBackgnd_Load);
            Sys.Timer.Tick_1000ms += new EventHandler(this.tmr_Time_Tick);
            SB.WriteMsg(90, "MMI: ScreenManager.Init()");
            // The screen manager gets this form only after its controls and key handlers are in
            // place, and Init.MMI_Phase2 runs after it.
            Sys.ScreenManager.Init(this);
            Init.MMI_Phase2();
            Sys.MMI_DNC.ReadFileFail += new GlobalObject.MMI_DNC.ReadFileFailDelegate(Frm_ReadDncFileFail);
            Sys.CncEvent.CncParamChanged += new EventHandler(Cnc_OnParamChanged);
            Sys.CncEvent.CncModeChanged += new EventHandler(Cnc_OnCncModeChanged);
            Sys.CncEvent.CncStatusChanged += new EventHandler(Cnc_OnCncStatusChanged);
            Sys.ActionCenter.Process(ActionSpace.ActionType.ScreenMrg, "ResetDNCData");

            Sys.CncEvent.CncAbsCoordChanged += new EventHandler(Cnc_OnAbsCoordChanged);

            Sys.CncEvent.CncSvoPowerOff += new EventHandler(Cnc_SvoPowerOff);
        }

        protected override void Dispose(bool disposing)
        {
            WinApi.ShowCursor(true);    // system->MMI 
            SB.DeinitMsgQueue();
            // This clears bit 0 (the MPG shift signal) of this register when the form is disposed.
            Cnc.PLC.RRegister[606] &= ~1;
            base.Dispose(disposing);
        }

        #region for Init

        private void InitializeComponent()
        {
            this.Controls.Add(Sys.CncEvent);
            // Full Screen Controls
            this.Controls.Add(Sys.BackgndBrowser.GetControl("DO_NOT_USING_THIS_FUNCTION"));

            // Fenubar
            foreach (OCFenuBar fenuBar in Sys.Fenubar.GetControl("DO_NOT_USING_THIS_FUNCTION"))
                this.Controls.Add(fenuBar);

            Size CE_ClientSize = MMIConfig.GetWindowDisplaySize();
            this.ClientSize = CE_ClientSize;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmBackgnd));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("CncMon")));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Text = "CNC Monitor";
        }

        private void FrmBackgnd_Load(object sender, System.EventArgs e)
        {
            // if MMI module Crash: report error and close whole system!
            Int16 errorCode = 0;
            bool isCrash = false;

            try
            {
                // Any exception from the last init phase is caught and reported through Err.Show,
                // so it does not escape the Load handler.
                Init.MMI_LastPhase();
            }
            catch
            {
                isCrash = true;
            }

            if (isCrash == true)
            {
                // errorCode is never assigned after its declaration, so the D4 format always shows
                // the code as "0000".
                Err.Show(
                            Err.Status.InitializingCNC,
                            Err.Code.RDUse,
                            errorCode.ToString("D4")
                        );
            }
        }

        #endregion

        #region for Event
        private void Frm_ReadDncFileFail()
        {
            // Invoke runs the message box on the thread that owns this form and waits for it to
            // return, so ReadFileFail can be raised from another thread.
            Invoke(new EventHandler(delegate
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::DNC::ReadDNCFileFailure"), ResMap.Lookup("MMI::DNC::Title"));
            }));
        }

        /// <summary>
        /// Runs on every 1000 ms timer tick. A positive count from Listener_DumpRecords for the
        /// auto-backup listener sets the DiskA backup flag; the records dumped into dummy are not
        /// read.
        /// </summary>
        private void tmr_Time_Tick(object sender, EventArgs e)
        {
            System.Collections.Generic.List<EventTriggerStruct.DataRecord> dummy = new System.Collections.Generic.List<EventTriggerStruct.DataRecord>();

            if (Cnc.Listener_DumpRecords(Calleno.MMICommon.BackupRestore.AB_Status.m_nAutoBackupListenId,
                ref dummy) > 0)
            {
                Calleno.MMICommon.BackupRestore.AB_Status.Create_Flag(
                                Calleno.MMICommon.BackupRestore.E_AB_Action.AB_DiskA);
            }

        }

        private void Cnc_OnCncModeChanged(object sender, EventArgs e)
        {
            CheckAbsUsable();
        }

        /// <summary>
        /// Last CNC status seen by Cnc_OnCncStatusChanged. It starts at the enum's default value
        /// and is updated on every status event.
        /// </summary>
        private Cnc.ECncStatus m_preStatus;
        private void Cnc_OnCncStatusChanged(object sender, EventArgs e)
        {
            bool bIsCycleStart = false;
            Cnc.ECncStatus curStatus = Cnc.State.CncStatus;

            // A cycle start is a move from any status ordered below Busy into Busy. For example, a
            // lower status followed by Busy gives true, but Busy followed by Busy again gives
            // false, so repeated Busy events do not rerun UseTimeProcess or CheckDNCMode.
            if (m_preStatus < Cnc.ECncStatus.Busy && curStatus == Cnc.ECncStatus.Busy)
            {
                m_preStatus = curStatus;
                //To avoid reset when CycleStop
                m_mmiState.UseTimeProcess();
                Sys.MMI_DNC.CheckDNCMode();
                bIsCycleStart = true;
            }
            else
            {
                m_preStatus = curStatus;
                bIsCycleStart = false;
            }

            // CheckAbsUsable runs on every status event. SetAdjustUsable then disables the Adjust
            // button on a cycle start and enables it again on any other status change.
            CheckAbsUsable();

            SetAdjustUsable(bIsCycleStart);
        }

        private void Cnc_OnParamChanged(object sender, EventArgs e)
        {
            // Machine.Refresh runs before the change checks below, so they see the refreshed
            // Machine state.
            Machine.Refresh();
            if (Machine.Param.ScrResolution_isChange())
                Calleno.MMICommon.MMIApi.ModifyCELoadResolution();		//修改設定檔訊息
            if (Machine.Param.Disk2_ID_isChange())
            {
                // When the second disk ID changes, main program 1 is reassigned to its name under
                // the "NcFiles" directory, and the FTP server is reconfigured to that directory.
                string szFTPPath = Cnc.LookupDirs("NcFiles");
                Cnc.AssignMainProgram(1, szFTPPath + "\\" + Cnc.State.MainProgram(1), 0, 1);
                CE.FTP.ConfigServer(szFTPPath);
            }

            // For Touch Type setting, 1:resistance, 0:capacitance.
            if (Machine.Param.TouchType_isChange())
            {
                // Errors from rewriting the touch driver setting are swallowed, so the DiskC
                // backup flag below is still set.
                try
                {
                    Calleno.MMICommon.Tools.Touch.ModifyTouchDriverSetting();
                }
                catch { }
            }

            // when Param File is changed
            Calleno.MMICommon.BackupRestore.AB_Status.Create_Flag(
                        Calleno.MMICommon.BackupRestore.E_AB_Action.AB_DiskC);
        }

        private void Cnc_OnAbsCoordChanged(object sender, EventArgs e)
        {
            // when ABS xy changed
            Calleno.MMICommon.BackupRestore.AB_Status.Create_Flag(
                        Calleno.MMICommon.BackupRestore.E_AB_Action.AB_DiskA);
        }

        private void Cnc_SvoPowerOff(object sender,EventArgs e)
        {
            frmReboot PowerOffMessage = null;
            PowerOffMessage = new frmReboot(ResMap.Lookup("MMI::Common::PowerOffShutDown"));
            PowerOffMessage.TopMost = true;
            // ShowDialog blocks this handler until the top-most power-off message is closed.
            PowerOffMessage.ShowDialog();
        }

        /// <summary>
        /// On serial-servo machines only, asks the action center to resume or suspend the absolute
        /// home-set page, depending on what Machine.SerialServo.EnableAbsHomeSet returns.
        /// </summary>
        private void CheckAbsUsable()
        {
            // only in serial axes
            if (Machine.isSerialServo)
            {
                // if is usable, Resume-> PAGE_ABS_HOMESET can  process event 
                if (Machine.SerialServo.EnableAbsHomeSet())
                {
                    Sys.ActionCenter.ProcessOld(this, new ActionEventArgs("DoResumeAbsHomeSet"));
                }
                else
                {
                    Sys.ActionCenter.ProcessOld(this, new ActionEventArgs("DoSuspendAbsHomeSet"));
                }
            }
        }

        /// <summary>
        /// Adjust button: only mode can be used
        /// </summary>
        /// <param name="isCycleStart"></param>
        private void SetAdjustUsable(bool isCycleStart)
        {
            // On machines without serial servos the Adjust button is left as it is.
            if (Machine.isSerialServo == false)
                return;

            if (isCycleStart == true)
            {
                Sys.Fenubar.Button["AdjustApplication"].Disable();
            }
            else
            {
                Sys.Fenubar.Button["AdjustApplication"].Enable();
            }
        }
       
        /// <summary>
        /// Hot-key state shared by the form's KeyDown chain and the OnHotKeyProcess event, which
        /// restores the screen manager's active screen stack.
        /// </summary>
        private MMIState m_mmiState = new MMIState();
        #endregion
    }
}
