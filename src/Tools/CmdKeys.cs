using System.Windows.Forms;

namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// One hidden key sequence: StateMachine follows the keys pressed and runs the action once the
    /// whole sequence has been typed in order; a wrong key starts it again.
    /// </summary>
    class CmdKeys
    {
        private MethodInvoker m_Action;
        private Keys[] m_Keys;
        private int m_nStep;

        public CmdKeys(MethodInvoker action, params Keys[] keys)
        {
            m_Action = action;
            m_Keys = keys;
        }

        public void StateMachine(KeyEventArgs e)
        {
            if (m_Keys.Length == 0) return;
            if (e.KeyCode == m_Keys[m_nStep])
                m_nStep++;
            else
                m_nStep = (e.KeyCode == m_Keys[0]) ? 1 : 0;

            if (m_nStep < m_Keys.Length) return;
            m_nStep = 0;
            m_Action();
        }
    }
}
