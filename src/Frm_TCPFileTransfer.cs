/*
 * Shows a modal progress dialog while TCP file transfers run one after another through the
 * FileTransfer engine a subclass puts in m_Fp. Start begins each item and blocks in ShowDialog;
 * the engine's callbacks, possibly off the UI thread, update the bar through Invoke and, on stop,
 * record any failure and close the dialog. Stopped then reports Successed or Failed.
 */
namespace Calleno.MMICommon
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Drawing;

    using Calleno.OpenCNC;
    using static Calleno.OpenCNC.OcApiTCP;
    using static Calleno.MMICommon.Tools.Disk;
    using Calleno.OpenCNC.Threading;
    public abstract class Frm_TCPFileTransfer : Form
    {
        public enum TFinish
        {
            Successed,
            Failed,
            // Not a finish state: no stopped transfer reports it (Scr_Ladder_Event compares
            // against it as ExecuteStatus.E_NOT_FINISH).
            E_NOT_FINISH
        }

        /// <summary>
        /// Caller data handed back unchanged in TStoppedArgs; it is read when Start ends, so
        /// StoppedParameter must be set before calling Start.
        /// </summary>
        public struct TStoppedPara
        {
            public TModifyMethods Method;
            public string SuccessMessage;
            public string FailMessage;
        }
        public class TStoppedArgs
        {
            public readonly TFinish FinishStatus;
            public readonly TStoppedPara CallBackParameter;

            protected internal TStoppedArgs(TFinish status, TStoppedPara parameter)
            {
                FinishStatus = status;
                CallBackParameter = parameter;
            }
        }

        public delegate void FileTransferStoppedEventHandler(TStoppedArgs FinishArg);
        private event FileTransferStoppedEventHandler m_Stopped;
        /// <summary>
        /// Both accessors are Synchronized, so subscriptions from different threads lock on this
        /// instance and do not interleave.
        /// </summary>
        public event FileTransferStoppedEventHandler Stopped
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_Stopped += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_Stopped -= value;
            }
        }

        protected FileTransfer m_Fp;
        public TStoppedPara StoppedParameter;

        private ProgressBar m_pbTransfer;
        private Label m_lbMessageText;
        private Button m_btnCancel;
        /// <summary>
        /// Set by the Load handler and cleared by TransferStoppedEvent; the stop handler waits for
        /// it so Close is not sent before the dialog has loaded.
        /// </summary>
        private bool m_bHasShow = false;
        /// <summary>
        /// Outcome flag: set from m_Fp.Start, cleared on any non-Successful stop code, and read by
        /// the loop and by TransferStopped.
        /// </summary>
        private bool m_bRunFlag;

        /// <summary>
        /// Example with three items where the second stops with an error: item 1 shows "(1/3) name"
        /// and completes, item 2's dialog closes with the flag false, the loop breaks, item 3 never
        /// starts and Stopped gets Failed. An empty list starts nothing and reports the flag as it
        /// stands, Failed on a new form.
        /// </summary>
        public void Start(List<TFileTransferParameter> itemList)
        {
            int i = 0;
            int count = itemList.Count;
            string PathName;
            foreach (TFileTransferParameter tItem in itemList)
            {                                                         // ===== 依序開始作傳檔動作 =====
                PathName = File.Path(tItem.szLocalFileName);          // ===== 更新檢核寫入的目錄 =====
                Dir.CheckAndCreate(PathName);

                i++;
               
                this.m_lbMessageText.Text = "(" + i.ToString() + "/" + count.ToString() + ") " + tItem.szRemoteFileName;
                // On a false return the loop stops before ShowDialog, so no stop callback is
                // waited for.
                m_bRunFlag = m_Fp.Start(tItem.szLocalFileName, tItem.szRemoteFileName);
                if (m_bRunFlag == false)
                {
                    break;
                }
                ShowDialog();
                if (m_bRunFlag == false)
                {
                    break;
                }
            }
            TransferStopped();      // ===== 完成後觸發結束事件 =====
		}
         
        protected internal Frm_TCPFileTransfer()
        {
            InitializeComponent();
            this.Location = new Point(Screen.PrimaryScreen.Bounds.Width / 2 - this.Width / 2,
                                               Screen.PrimaryScreen.Bounds.Height / 2 - this.Height / 2);
        }

        protected void ProgressUpdateEvent(int nCurrent, int nTotal)
        {
            // Maximum is set before Value because ProgressBar.Value throws outside
            // Minimum..Maximum, e.g. a current of 500 against an old maximum of 100.
            TotalProgress = (uint)nTotal;
            CurrentProgress = (uint)nCurrent;
            SafeRefresh();
        }

        protected void TransferStoppedEvent(TErrorCode ErrorNO)
        {
            // Sleeps in 1 ms steps until Load has run, then clears the flag for the next item.
            while (m_bHasShow == false)
            {
                MMI_Thread.Sleep(1);
            }
            m_bHasShow = false;
            // Any code other than Successful fails the whole run and ends the item loop in Start.
            if (ErrorNO != TErrorCode.Successful)
            {
                m_bRunFlag = false;
            }
            Finished();           
        }

        private void InitializeComponent()
        {
            this.m_pbTransfer = new System.Windows.Forms.ProgressBar();
            this.m_lbMessageText = new System.Windows.Forms.Label();
            this.m_btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // Process bar
            this.m_pbTransfer.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            this.m_pbTransfer.Location = new System.Drawing.Point(12, 83);
            this.m_pbTransfer.Name = "pbTransfer";
            this.m_pbTransfer.Size = new System.Drawing.Size(497, 21);
            this.m_pbTransfer.TabIndex = 0;
            // Label
            this.m_lbMessageText.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            this.m_lbMessageText.Location = new System.Drawing.Point(12, 22);
            this.m_lbMessageText.Name = "lbMessageText";
            this.m_lbMessageText.Size = new System.Drawing.Size(416, 58);
            this.m_lbMessageText.TabIndex = 1;
            this.m_lbMessageText.Text = "lbMessageText";
            //Button
            this.m_btnCancel.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
            this.m_btnCancel.Location = new System.Drawing.Point(434, 22);
            this.m_btnCancel.Name = "btCancel";
            this.m_btnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_btnCancel.TabIndex = 2;
            this.m_btnCancel.Text = "btCancel";
            this.m_btnCancel.Visible = false;

            // Form
            this.ClientSize = new System.Drawing.Size(519, 116);
            this.ControlBox = false;
            this.Controls.Add(this.m_btnCancel);
            this.Controls.Add(this.m_lbMessageText);
            this.Controls.Add(this.m_pbTransfer);
            this.Name = "Scr_Progress";
            this.Load += new EventHandler(Frm_TCPFileTransProgress_Load);
            this.ResumeLayout(false);			
        }

        private void Frm_TCPFileTransProgress_Load(object sender, EventArgs e)
        {
            m_bHasShow = true;
        }

        private uint CurrentProgress
        {
            get
            {
                return (uint)m_pbTransfer.Value;
            }
            set
            {
                SetCurrentProgress((int)value);
            }
        }
        private uint TotalProgress
        {
            get
            {
                return (uint)m_pbTransfer.Maximum;
            }
            set
            {
                SetTotalProgress((int)value);
            }
        }

        private delegate void SetCurrentProgressCallback(int value);
        private void SetCurrentProgress(int nVal)
        {
            // Invoke reruns this method on the UI thread and blocks the caller until it finishes;
            // there the else branch sets the value.
            if (m_pbTransfer.InvokeRequired == true)
            {
                SetCurrentProgressCallback d = new SetCurrentProgressCallback(SetCurrentProgress);
                Invoke(d, new object[] { nVal });
            }
            else
            {
                m_pbTransfer.Value = nVal;
            }
        }

        private delegate void SetTotalProgressCallback(int value);
        private void SetTotalProgress(int nVal)
        {
            if (m_pbTransfer.InvokeRequired == true)
            {
                SetTotalProgressCallback d = new SetTotalProgressCallback(SetTotalProgress);
                Invoke(d, new object[] { nVal });
            }
            else
            {
                m_pbTransfer.Maximum = nVal;
            }
        }

        private delegate void SafeRefreshCallback();
        private void SafeRefresh()
        {
            if (InvokeRequired == true)
            {
                SafeRefreshCallback d = new SafeRefreshCallback(SafeRefresh);
                Invoke(d);
            }
            else
            {
                Refresh();
            }
        }

        private delegate void FinishedCallback();
        private void Finished()
        {
            if (InvokeRequired == true)
            {
                // Close itself is marshalled to the UI thread; closing ends the ShowDialog call in
                // Start.
                FinishedCallback d = new FinishedCallback(Close);
                Invoke(d);
            }
            else
            {             
                Close();
            }
        }

        private void TransferStopped()
        {
            // After a non-empty list, Successed means the flag is still true, i.e. every started
            // item succeeded.
            TStoppedArgs thisArg = new TStoppedArgs(m_bRunFlag ? TFinish.Successed : TFinish.Failed, StoppedParameter);            
            if (m_Stopped != null)
            {
                m_Stopped(thisArg);
            }     
        }
    }
}
