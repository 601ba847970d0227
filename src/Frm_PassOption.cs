using System.Windows.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Input dialog for a serial number or option pass key (Scr_SystemInfo); the key itself is
    /// checked by the controller (Cnc.OptionProtect.putPassKey).
    /// </summary>
    internal class Frm_PassOption : Frm_MMIInput
    {
        public void SetLayout(int nX, int nY, string szTitle)
        {
            SetLayout(szTitle, szTitle, "", nX, nY);
        }

        /// <summary>
        /// Shows the dialog modally with the OK/Cancel soft keys and restores the fenu afterwards.
        /// </summary>
        public DialogResult ShowDialogAndChangeFenu()
        {
            return MMIApi.ShowDialogAndChangeFenu(this, Frm_MMIMessageBox.InputButton.OKCancel);
        }
    }
}
