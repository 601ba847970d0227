/*
 * Sets up the progress dialog for downloads, putting a FileDownload engine in m_Fp and hooking its
 * progress and stop events to the base handlers.
 */
namespace Calleno.MMICommon
{
    using static Calleno.OpenCNC.OcApiTCP;
    internal class Frm_TCPFileDownload : Frm_TCPFileTransfer
    {
        public Frm_TCPFileDownload()
        {
            m_Fp = new FileDownload();
            m_Fp.EventUpdate += new FileTransferUpdateProgress(ProgressUpdateEvent);
            m_Fp.EventStopped += new Calleno.OpenCNC.OcApiTCP.FileTransferStoppedEventHandler(TransferStoppedEvent);
        }
    }
}
