namespace Calleno.MMICommon
{
    using Calleno.OpenCNC;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    internal class BreakPointHandler
    {
        private GetPercentageHandler m_getPercentage;
        private Calleno.OpenCNC.Threading.MMI_Thread m_thrdBreakPoint;
        private int m_nSearchLineNo;
        private int m_nSearchPercent;
        private int m_nBusy;
        private System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();
        private string m_szSearchFile = "";
        private int m_nSearchFileDataPosition = -1;

        public event GetPercentageHandler GetPercentage
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_getPercentage = (GetPercentageHandler)System.Delegate.Combine(m_getPercentage, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_getPercentage = (GetPercentageHandler)System.Delegate.Remove(m_getPercentage, value);
            }
        }

        public BreakPointHandler()
        {
            m_timer.Tick += new System.EventHandler(m_timer_Tick);
            m_timer.Interval = 5000;
        }

        public void Start(string szFilePath, int nLineNo)
        {
            m_szSearchFile = szFilePath;
            m_nSearchLineNo = nLineNo;
            m_timer.Enabled = true;
            m_thrdBreakPoint = new Calleno.OpenCNC.Threading.MMI_Thread(new System.Threading.ThreadStart(BreakPointSearch));
            m_thrdBreakPoint.Priority = Calleno.OpenCNC.Threading.MMI_ThreadPriority.THREAD_PRIORITY_ABOVE_NORMAL;
            m_thrdBreakPoint.Start();
        }

        public void ExitBreakPointSearch()
        {
            try
            {
                BreakPointHandler.CEMMI_ExitBreakPointSearch();
            }
            catch
            {
            }
        }

        public int ProcessPercentage()
        {
            return m_nSearchPercent;
        }

        public int IsBusy()
        {
            return m_nBusy;
        }

        private void BreakPointSearch()
        {
            try
            {
                BreakPointHandler.CEMMI_BreakPointSearch(m_szSearchFile, m_nSearchLineNo);
                m_nSearchPercent = BreakPointHandler.CEMMI_BreakPointSearchPercent();
                m_nSearchFileDataPosition = BreakPointHandler.CEMMI_GetBreakPointSearchDataPosition();
                m_nBusy = BreakPointHandler.CEMMI_BreakPointIsBusy();
                m_timer.Enabled = false;
                if (null != m_getPercentage)
                {
                    m_getPercentage(m_nSearchPercent, m_nSearchFileDataPosition);
                }
                m_thrdBreakPoint.Abort();
            }
            catch
            {
                m_timer.Enabled = false;
                m_nSearchPercent = 0;
                m_nBusy = 0;
                m_thrdBreakPoint.Abort();
            }
        }

        private void m_timer_Tick(object sender, EventArgs e)
        {
            try
            {
                m_nSearchPercent = BreakPointHandler.CEMMI_BreakPointSearchPercent();
                m_nSearchFileDataPosition = BreakPointHandler.CEMMI_GetBreakPointSearchDataPosition();
                m_nBusy = BreakPointHandler.CEMMI_BreakPointIsBusy();
                if (null != m_getPercentage)
                {
                    m_getPercentage(m_nSearchPercent, m_nSearchFileDataPosition);
                }
            }
            catch
            {
                m_nSearchPercent = 0;
                m_nBusy = 0;
            }
        }

        [DllImport("CEMMIAPI.dll", EntryPoint="CEMMI_BreakPointSearch", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern int CEMMI_BreakPointSearch(string FileName, int lineNo);
        [DllImport("CEMMIAPI.dll", EntryPoint="CEMMI_BreakPointSearchPercent", SetLastError=true)]
        public static extern int CEMMI_BreakPointSearchPercent();
        [DllImport("CEMMIAPI.dll", EntryPoint="CEMMI_BreakPointIsBusy", SetLastError=true)]
        public static extern int CEMMI_BreakPointIsBusy();
        [DllImport("CEMMIAPI.dll", EntryPoint="CEMMI_ExitBreakPointSearch", SetLastError=true)]
        public static extern void CEMMI_ExitBreakPointSearch();
        [DllImport("CEMMIAPI.dll", EntryPoint="CEMMI_GetBreakPointSearchDataPosition", SetLastError=true)]
        public static extern int CEMMI_GetBreakPointSearchDataPosition();
        public delegate void GetPercentageHandler(int nPercentage, int nSearchFileDataPosition);
    }
}
