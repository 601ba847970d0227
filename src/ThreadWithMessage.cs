/*
 * Holds a title and message so that ThreadProc, which matches the ThreadStart signature, can show
 * them in a message box.
 */
namespace Calleno.MMICommon
{
    class ThreadWithMessage
    {
        string m_szTitle;
        string m_szMsg;

        public ThreadWithMessage(string szTitle, string szMsg)
        {
            m_szTitle = szTitle;
            m_szMsg = szMsg;
        }
        public void ThreadProc()
        {
            ShowMessageBox.Show(m_szMsg, m_szTitle);
        }
    }
}
