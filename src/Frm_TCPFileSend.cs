/*
 * Same setup with a FileSend engine; the stop delegate is fully qualified because the base class
 * declares a nested delegate of the same name.
 */
namespace Calleno.MMICommon
{
    using static Calleno.OpenCNC.OcApiTCP;
    public class Frm_TCPFileSend : Frm_TCPFileTransfer
    {
        public Frm_TCPFileSend()
        {
            m_Fp = new FileSend();
            m_Fp.EventUpdate += new FileTransferUpdateProgress(ProgressUpdateEvent);
            m_Fp.EventStopped += new Calleno.OpenCNC.OcApiTCP.FileTransferStoppedEventHandler(TransferStoppedEvent);
        }
    }
}
