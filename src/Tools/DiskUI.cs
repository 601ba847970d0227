/*
 * Holds one CopyBox shared by all callers, built once by the static constructor and wired to the
 * MMIApi key handlers.
 */
namespace Calleno.MMICommon.Tools
{
    class DiskUI
    {
        public static CopyBox m_FileCopyBox; //複製檔案BOX

        static DiskUI()
        {
            m_FileCopyBox = new CopyBox();
            m_FileCopyBox.KeyPreview = true;
            m_FileCopyBox.KeyDown += new System.Windows.Forms.KeyEventHandler(MMIApi.CaptureForm_KeyDown);
            m_FileCopyBox.KeyUp += new System.Windows.Forms.KeyEventHandler(MMIApi.CaptureForm_KeyUp);
        }
    }
}
