/*
 * Shows a popup list of pending alarms, merging MMI alarms with CNC alarms. On init it sizes
 * itself by PopupAlarmWindowStretch, builds the list box and subscribes one handler to both
 * alarm-change events. Each change rebuilds the list through RefreshPendingAlarm, then brings this
 * screen up if any alarm remains, or leaves the MESSAGEBOX menu if none do. changeHelpFile maps
 * the selected row back into m_PendingAlarm to choose the help file and section. ExitMessageBox
 * clears pending MMI alarms and the hint before returning to the previous screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Event;
using Calleno.MMICommon.Authority;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    internal class Scr_PopupAlarm : ScreenBase
    {
        ListBox m_LstAlarm;
        /// <summary>
        /// Filtered MMI alarms followed by filtered CNC alarms; list row i shows element Length - i
        /// - 1.
        /// </summary>
        TAlarmInfo[] m_PendingAlarm;

        /// <summary>
        /// Set by RefreshPendingAlarm; true when at least one alarm passed the filter.
        /// </summary>
        bool m_isAlarmExist;

        public Scr_PopupAlarm()
        {
            ScreenName = "PopupAlarm";
        }

        /// <summary>
        /// A missing action key or any exception thrown by the handler is swallowed, so an unknown
        /// action does nothing.
        /// </summary>
        protected internal override void ProcessAction(object sender, ActionEventArgs e)
        {
            try
            {
                UniqueActions[e.Action].Invoke(sender, e);
            }
            catch { }
        }

        protected override void Btn_Close_Click(object sender, EventArgs e)
        {
            RaiseChangeFenu("..");
        }

        protected internal override void SetChildFocus()
        {
            m_LstAlarm.Focus();
        }

        protected override void On_Init()
        {
            CreateScreen();

            SetPopupbase(true);
            BackColor = Color.White;

            // Keeps the bottom edge at 344 and the horizontal centre at 400 before ReLayout:
            // stretch 1.0 gives point (100,150) and size 600x194, stretch 0.5 gives (250,247) and
            // 300x97.
            Location = ReLayout.Point((int)(400 - 300 * MMIConfig.PopupAlarmWindowStretch), 
                                      (int)(344 - 194 * MMIConfig.PopupAlarmWindowStretch));
            Size = ReLayout.Size((int)(600 * MMIConfig.PopupAlarmWindowStretch),
                                 (int)(194 * MMIConfig.PopupAlarmWindowStretch));

            // Title height scales with the stretch and its width follows the window; the close
            // button width scales too and its height matches the title.
            TitleSize = new Size(Width, (int)(TitleSize.Height * MMIConfig.PopupAlarmWindowStretch));
            if (CloseButtonVisible)
            {
                CloseButtonSize = new Size((int)(CloseButtonSize.Width * MMIConfig.PopupAlarmWindowStretch), TitleSize.Height);
            }

            Sys.CncEvent.CncAlarmChanged += new EventHandler(OnAlarmChanged);
            MMIEvent.MMIAlarmChanged += new MMIEvent.MMIEventHandler(OnAlarmChanged);

            m_LstAlarm.Location = ReLayout.Point(0, 0);
            m_LstAlarm.Font = new Font(MMIConfig.DefAppFontType, MMIConfig.PopupAlarmFontSize * (float)(MMIConfig.ScreenStretch), FontStyle.Regular);
            m_LstAlarm.Size = ReLayout.Size(600, 216);
            m_LstAlarm.SelectedIndexChanged += new EventHandler(LstAlarm_SelectedIndexChanged);
            this.Controls.Add(m_LstAlarm);

            // Fits the list box to the client rectangle now that size and title are set;
            // base.OnResize receives null.
            OnResize(null);
        }

        protected override void On_Show()
        {
            PutTitleString(ResMap.Lookup("MMI::Alarm::Title"));
            m_LstAlarm.Focus();


            if (!Sys.Fenubar.ActiveFenuIs("MESSAGEBOX"))
            {
                RaiseChangeFenu("MessageBox");
            }
        }

        protected override void OnResize(EventArgs e)
        {
            Rectangle rect = base.GetClientRect();

            if (m_LstAlarm != null)
            {
                m_LstAlarm.Location = new Point(rect.X, rect.Y);
                // The list is 10 scaled pixels taller than the client rectangle.
                m_LstAlarm.Size = new Size(rect.Width, rect.Height + (int)(10 * MMIConfig.ScreenStretch));
            }
            base.OnResize(e);
        }

        private void CreateScreen()
        {
            m_LstAlarm = new ListBox();
            this.ClientSize = ReLayout.Size(600, 194);

            this.Priority = ScreenPriority.UserTime;

            if (Machine.Param.isTouchEnable)
                CloseButtonVisible = true;
            else
                CloseButtonVisible = false;

            AddAction("ExitMessageBox", new DoActionHandler(ExitMessageBox));
        }


        /// <summary>
        /// Only MMI alarms are cleared here; pending CNC alarms stay and will reappear on the next
        /// alarm change.
        /// </summary>
        private void ExitMessageBox(object sender, EventArgs e)
        {
            if (MMIAlarmMsg.PendingCount > 0)
            {
                MMIAlarmMsg.ClearAlarmMsg();
            }
            Cnc.ClearHint();
            RaiseBackPreScreen();
        }


        /// <summary>
        /// With alarms present, an active MPGMessage menu is left before switching to this screen;
        /// with none, only the MESSAGEBOX menu is left and the screen is not switched away.
        /// </summary>
        private void OnAlarmChanged(object sender, EventArgs e)
        {
            RefreshPendingAlarm();

            if (m_isAlarmExist)
            {
                if (Sys.Fenubar.ActiveFenuIs("MPGMessage"))
                {
                    RaiseChangeFenu("..");
                }
                RaiseSwitchScreen();
            }
            else
            {   // NC alarm is clear
                if (Sys.Fenubar.ActiveFenuIs("MESSAGEBOX"))
                {
                    RaiseChangeFenu("..");
                }
            }
        }

        /// <summary>
        /// MMI alarms are added before CNC alarms, and the help file is updated only after the list
        /// is refilled so the row-to-array mapping matches.
        /// </summary>
        private void RefreshPendingAlarm()
        {
            List<TAlarmInfo> PendingList = new List<TAlarmInfo>();
            TAlarmInfo[] Pending = null;

            m_LstAlarm.Items.Clear();

            Pending = PendingAlarmFilter(MMIAlarmMsg.GetPending());
            if (Pending != null)
                PendingList.AddRange(Pending);

            Pending = PendingAlarmFilter(Cnc.Alarm.GetPending());
            if (Pending != null)
                PendingList.AddRange(Pending);

            m_PendingAlarm = PendingList.ToArray();
            foreach (TAlarmInfo a in m_PendingAlarm)
            {
                // Inserting at 0 reverses the order: array [A,B,C] is listed as C,B,A.
                m_LstAlarm.Items.Insert(0, MMIApi.AlarmInfo(false, a));
            }

            changeHelpFile();

            if (m_PendingAlarm == null || m_PendingAlarm.Length == 0)
            {
                m_isAlarmExist = false;
            }
            else
            {
                m_isAlarmExist = true;
            }

        }

        /// <summary>
        /// With isAlarmPopup on, the input returns unchanged, null included; otherwise only EAC_MMI
        /// alarms are kept, null stays null and no match gives an empty array.
        /// </summary>
        private TAlarmInfo[] PendingAlarmFilter(TAlarmInfo[] PendingAlarm)
        {
            if (MMIConfig.isAlarmPopup)
            {
                return PendingAlarm;
            }
            else
            {
                if (PendingAlarm == null)
                {
                    return PendingAlarm;
                }
                List<TAlarmInfo> PendingList = new List<TAlarmInfo>();
                for (int i = 0; i < PendingAlarm.Length; i++)
                {
                    if (PendingAlarm[i].ClassID == EAlarmClassID.EAC_MMI)
                    {
                        PendingList.Add(PendingAlarm[i]);
                    }
                }
                return PendingList.ToArray();
            }

        }

        private void LstAlarm_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (StopScreenSave != null)
                StopScreenSave();
            changeHelpFile();
        }

        private void changeHelpFile()
        {
            if (m_LstAlarm.Items.Count == 0)
            {
                m_szHelpFile = "";
                m_szHelpSection = "";
                return;
            }

            // Selecting row 0 raises SelectedIndexChanged, which runs this method once more before
            // the lookup below.
            if (m_LstAlarm.SelectedIndex < 0)
            {
                m_LstAlarm.SelectedIndex = 0;
            }
            // Undoes the reversed insert: with 3 alarms and row 0 selected, index 3 - 0 - 1 = 2,
            // the last array element.
            TAlarmInfo Alarm = m_PendingAlarm[m_PendingAlarm.Length - m_LstAlarm.SelectedIndex - 1];
            CncHelpEventArgs HelpData = MMIApi.GetHelpData(Alarm);

            m_szHelpFile = HelpData.HelpFile;
            m_szHelpSection = HelpData.HelpSection;
        }


    }
}
