/*
 * Routes a named UI action to an external ActionRouter.dll when that file is present, and reports
 * whether it was handled. The constructor checks for the DLL once. Process then calls the DLL's
 * ProcessAction through m_ldfs, passing the sending screen or, failing that, the active screen.
 */
using System.Windows.Forms;

namespace Calleno.MMICommon.ActionSpace
{
    sealed class ActionRouter
    {
        private LDFS.LDFS m_ldfs;
        private bool m_isExist;
        private string m_szDllName;

        internal enum Result
        {
            Unprocessed,
            ProcessDone
        }

        /// <summary>
        /// The DLL is looked for only here, so a file added or removed later is not noticed by this
        /// instance. m_ldfs is created only when the file exists, and Process relies on m_isExist
        /// to avoid using it otherwise.
        /// </summary>
        internal ActionRouter()
        {
            m_szDllName = Paths.Res.Maker.RePath(@"Common\DllAction\Dll" + "\\" + "ActionRouter.dll");
            if (Calleno.MMICommon.Tools.Disk.File.Exist(m_szDllName))
            {
                m_isExist = true;
                m_ldfs = new LDFS.LDFS();
            }
            else
            {
                m_isExist = false;
            }
        }

        internal Result Process(object sender, string szAction)
        {
            if (!m_isExist)
            {
                return Result.Unprocessed;
            }

            object objReturn = null;
            ScreenBase objSender = null;

            if (sender is ScreenBase)
            {
                objSender = (ScreenBase)sender;
            }
            else
            {
                objSender = Sys.ScreenManager.ActiveScreen;
            }

            objReturn = m_ldfs.Invoke(m_szDllName,
                                      "CallenoLibrary",
                                      "ActionRouter",
                                      "ProcessAction",
                                      new object[] {objSender, szAction});
            return (ActionRouter.Result) objReturn;
        }
    }
}
