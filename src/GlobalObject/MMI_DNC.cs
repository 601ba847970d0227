/*
 * Streams a DNC program file into the CNC kernel on a background thread. ShowDNCProgFileMang picks
 * the file and assigns FILEDNC as main program 1. CheckDNCMode then resets all state and starts
 * DNC_Work, which alternately reads the file into a ten-slot ring of text blocks and pushes ready
 * slots into Cnc.DNC. An empty string marks a free slot; m_nDNC_CurrentBuffCount is checked by
 * isDNCBuffFull and m_nDNC_CurrentDataCount is the slot sent next. A CNC reset aborts the thread
 * through ResetDNCData. A break-point search event stores a file position that the next
 * CheckDNCMode keeps instead of starting at zero.
 */
using System.IO;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;

namespace Calleno.MMICommon.GlobalObject
{
    sealed internal partial class MMI_DNC
    {
        /// <summary>
        /// Number of slots in the ring of text blocks; both ring indices wrap modulo this value.
        /// </summary>
        private const int DNC_BuffNum = 10;
        /// <summary>
        /// Threshold compared with Cnc.DNC.GetBufferSize(); blocks are sent only while the reported
        /// size is larger than this.
        /// </summary>
        private const long DNC_BuffSize = 1024;

        private bool m_isDncMode = false;
        /// <summary>
        /// Index used by isDNCBuffFull: the ring counts as full when the slot after this one still
        /// holds data.
        /// </summary>
        private int m_nDNC_CurrentBuffCount;
        /// <summary>
        /// Slot that DNC_SendBuffDataIntoKernal sends next; it advances modulo DNC_BuffNum after
        /// each send, e.g. 9 becomes 0.
        /// </summary>
        private int m_nDNC_CurrentDataCount;
        private StreamReader m_srDNCFileReader;
        /// <summary>
        /// ResetDNCData sets every slot to "", and the Length checks below rely on that; a
        /// non-empty slot holds blocks not yet sent.
        /// </summary>
        private string[] m_szDNCBuffArray = new string[DNC_BuffNum];
        /// <summary>
        /// File offset for reading; CheckDNCMode keeps it only when a break-point search has set
        /// it, otherwise it restarts at 0.
        /// </summary>
        private long m_nDNCFileReadPosition;
        private bool m_bDNCFileReadToEnd;
        private int m_nDNCFileReadFailCount;
        private MMI_Thread m_DNCThread;
        /// <summary>
        /// Set by DNCVar_DoDNCBreakPointSearch and cleared by ResetDNCData; tells CheckDNCMode to
        /// keep the searched position.
        /// </summary>
        private bool m_bDNC_BreakPointSearch;

        internal MMI_DNC()
        {
            // Any CNC reset stops streaming and clears the ring and the read state.
            Sys.CncEvent.CncResetHappen += new System.EventHandler(ResetDNCData);
            DNCVar.DoDNCBreakPointSearch += new DNCVar.DoDNCBreakPointSearchEventHandler(DNCVar_DoDNCBreakPointSearch);
        }

        ~MMI_DNC()
        {
            if (m_DNCThread != null)
            {
                m_DNCThread.Abort();
                m_DNCThread = null;
            }
        }

        internal delegate void ReadFileFailDelegate();
        internal ReadFileFailDelegate ReadFileFail;

        /// <summary>
        /// Starts streaming only when the CNC is in DNC mode and main program 1 is FILEDNC, as
        /// ShowDNCProgFileMang assigns it. Any running worker is aborted by ResetDNCData before a
        /// new one starts.
        /// </summary>
        internal void CheckDNCMode()
        {
            if (Cnc.State.CncMode != Cnc.ECncMode.Dnc)
            {
                return;
            }
            if (Cnc.State.MainProgram(1) != "FILEDNC")
            {
                return;
            }

            // The position must be saved before ResetDNCData zeroes it and clears the search flag;
            // e.g. after a search to 5000 the new worker resumes at 5000, otherwise at 0.
            long n_CurDNCFilePos = 0;
            if (m_bDNC_BreakPointSearch)
            {
                n_CurDNCFilePos = m_nDNCFileReadPosition;
            }

            ResetDNCData(null, null);

            m_nDNCFileReadPosition = n_CurDNCFilePos;

            m_nDNCFileReadPosition = n_CurDNCFilePos;

            // Must be true before Start, because DNC_Work leaves its loop as soon as it reads
            // false.
            m_isDncMode = true;
            m_DNCThread = new MMI_Thread(new System.Threading.ThreadStart(DNC_Work));
            m_DNCThread.Priority = MMI_ThreadPriority.Lowest;
            m_DNCThread.IsBackground = true;
            m_DNCThread.Start();
        }


        /// <summary>
        /// Ignored while the machine is busy. Cancel, or OK with an empty directory, returns one
        /// menu level. Otherwise it builds the full path, makes FILEDNC main program 1, clears the
        /// old stream state and shows the run menu.
        /// </summary>
        internal void ShowDNCProgFileMang(object sender, System.EventArgs e)
        {
            if (Machine.Status.isBusy)
                return;

            if (FileDialogBox.ShowOpen("DNC", MMIApi.ExternalDevice(), "*.*", false, "", false) == DialogResult.OK)
            {
                if (FileDialogBox.SelectedDirPath.Length == 0)
                {
                    Sys.ActionCenter.ChangeFenu("..");
                }
                else
                {
                    DNCVar.DNC_FileName = Path.GetFullPath(FileDialogBox.SelectedDirPath) + @"\" + FileDialogBox.SelectedFileName;

                    Cnc.AssignMainProgram(1, "FILEDNC", 0, 1);
                    ResetDNCData(null, null);
                    Sys.ActionCenter.Process(ActionSpace.ActionType.ScreenMrg, "ShowMenuRun");
                }

            }
            else
            {
                Sys.ActionCenter.ChangeFenu("..");
            }
        }

        /// <summary>
        /// Runs from the CNC reset event or directly with null arguments. It also clears the
        /// break-point flag and position, so callers that need the position must read it first.
        /// </summary>
        internal void ResetDNCData(object sender, System.EventArgs e)
        {

            if (m_DNCThread != null)
            {
                try
                {
                    // Exceptions from aborting are swallowed so the rest of the reset always runs.
                    m_DNCThread.Abort();
                }
                catch { }
                m_DNCThread = null;
            }
            m_isDncMode = false;

            Cnc.DNC.Reset();

            m_nDNC_CurrentBuffCount = 0;
            m_nDNC_CurrentDataCount = 0;
            m_srDNCFileReader = null;
            m_nDNCFileReadPosition = 0;
            m_bDNCFileReadToEnd = false;
            m_nDNCFileReadFailCount = 0;
            m_bDNC_BreakPointSearch = false;

            for (int i = 0; i < DNC_BuffNum; i++)
            {
                m_szDNCBuffArray[i] = "";
            }
        }


        /// <summary>
        /// Loops until m_isDncMode becomes false, which ResetDNCData does, or the send step does at
        /// end of file. Every sixth pass does no work: it drops the thread to Lowest priority and
        /// resets the counter. The other five raise it to Normal and read then send.
        /// </summary>
        private void DNC_Work()
        {
            int DNC_ThreadContinue = 0;
            int DNC_ThreadContinueLimit = 5;
            while (m_isDncMode == true)
            {
                if (DNC_ThreadContinue < DNC_ThreadContinueLimit)
                {
                    DNC_ThreadContinue++;
                    m_DNCThread.Priority = MMI_ThreadPriority.Normal;

                    DNC_ReadFileIntoMemoryBuff();

                    DNC_SendBuffDataIntoKernal();
                }
                else
                {
                    DNC_ThreadContinue = 0;
                    m_DNCThread.Priority = MMI_ThreadPriority.Lowest;
                }
            }
        }

        private bool isDNCBuffFull()
        {
            // The slot after the index is checked; e.g. with index 9 slot 0 is tested, so a
            // wrapped ring with data ahead reports full.
            int nNextBuffArrayIndex = (m_nDNC_CurrentBuffCount + 1) % DNC_BuffNum;

            if (m_szDNCBuffArray[nNextBuffArrayIndex].Length != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns at once if the current slot is empty. Otherwise it keeps sending while the
        /// kernel's reported size exceeds DNC_BuffSize and DNCBuffReady allows it. Each pass sends
        /// the current slot, frees it with "" and advances the index.
        /// </summary>
        private void DNC_SendBuffDataIntoKernal()
        {
            if (m_szDNCBuffArray[m_nDNC_CurrentDataCount].Length == 0)
            {
                return;
            }

            while (Cnc.DNC.GetBufferSize() > DNC_BuffSize)
            {
                if (!DNCBuffReady())
                {
                    break;
                }

                // An empty slot after end of file means everything was sent; clearing m_isDncMode
                // ends DNC_Work.
                if (m_szDNCBuffArray[m_nDNC_CurrentDataCount].Length == 0 && m_bDNCFileReadToEnd)
                {
                    m_isDncMode = false;
                    break;
                }

                Cnc.DNC.PutBlocks(m_szDNCBuffArray[m_nDNC_CurrentDataCount]);
                m_szDNCBuffArray[m_nDNC_CurrentDataCount] = "";
                m_nDNC_CurrentDataCount = (m_nDNC_CurrentDataCount + 1) % DNC_BuffNum;
            }
        }

        /// <summary>
        /// Holds the current slot back until the slot after it has data, unless the file has been
        /// read to the end. This way the last blocks are still sent when nothing follows them.
        /// </summary>
        private bool DNCBuffReady()
        {
            int nNextBuffArrayIndex = (m_nDNC_CurrentDataCount + 1) % DNC_BuffNum;
            if (m_szDNCBuffArray[nNextBuffArrayIndex].Length == 0 && !m_bDNCFileReadToEnd)
            {
                return false;
            }

            return true;
        }

        /// <param name="SearchDataPos"></param>
        private void DNCVar_DoDNCBreakPointSearch(object sender, int SearchDataPos)
        {
            // No file chosen or a position of -1 leaves the state unchanged; otherwise the
            // position takes effect on the next CheckDNCMode.
            if (DNCVar.DNC_FileName.Length == 0 || SearchDataPos == -1)
            {
                return;
            }

            m_bDNC_BreakPointSearch = true;
            m_nDNCFileReadPosition = SearchDataPos;
        }
    }
}
