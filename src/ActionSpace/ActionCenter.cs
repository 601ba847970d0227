/*
 * Routes operator actions to their handlers after checking the operator's authority. Process takes
 * a typed Action: it checks and logs it, then either moves the fenu bar or hands the action to the
 * screen manager. ProcessOld takes a semicolon-separated string instead: it first checks every
 * piece, then passes each piece down a chain of handlers until one accepts it. Init must run
 * before a ChangeFenu action arrives, because the fenu bar link is only set there.
 */
using System;

using System.Windows.Forms;
using Calleno.MMICommon.Authority;

namespace Calleno.MMICommon.ActionSpace
{
    internal sealed class ActionCenter
    {
        internal interface iFenubar
        {
            void LinkTo(string szFenu);
        }

        /// <summary>
        /// Stays null until Init copies it from Sys.Fenubar.
        /// </summary>
        private iFenubar m_iFenubar;
        /// <summary>
        /// Built in the constructor but only usable after Init has called its own Init.
        /// </summary>
        private SpecialAction m_pSpecialAction;

        internal ActionCenter()
        {
            m_pSpecialAction = new SpecialAction();
        }

        internal void Init()
        {
            m_iFenubar = Sys.Fenubar;
            m_pSpecialAction.Init();
        }

        /// <summary>
        /// 切换菜单
        /// </summary>
        public void ChangeFenu(string szFenu)
        {
            Process(null, new Action(ActionType.ChangeFenu, szFenu));
        }

        /// <summary>
        /// 处理新型命令
        /// </summary>
        /// <param name="pType"></param>
        /// <param name="szAction"></param>
        public void Process(ActionType pType, string szAction)
        {
            Process(null, new Action(pType, szAction));
        }
        public void Process(Action DoThis)
        {
            Process(null, DoThis);
        }
        public void Process(object sender, Action pAction)
        {
            // An action that fails the check is dropped silently and is not logged.
            if (!AuthoManager.CheckActionValid(pAction.szName)) return;
            Log.PostActionLog(pAction.szName);

            // Any type other than these two is logged but otherwise ignored.
            switch (pAction.Type)
            {
                case ActionType.ChangeFenu:
                    m_iFenubar.LinkTo(pAction.szName);
                    break;
                case ActionType.ScreenMrg:
                    {
                        OpenCNC.Forms.ActionEventArgs pArgs;
                        pArgs = new OpenCNC.Forms.ActionEventArgs(pAction.szName);
                        Sys.ScreenManager.ProcessAction(sender, pArgs, pAction.szName);
                        break;
                    }
                default:
                    break;
            }
        }
        //String[],  0 : Fenu  1: Action  ....
        internal void ProcessOld(object sender, OpenCNC.Forms.ActionEventArgs e)
        {
            // The whole string is rejected if it is empty or if any single piece fails the check.
            if (!CheckActionAuthority(e.Action)) return;

            // For example "A;B_2" gives "A" and "B_2". A trailing ";" gives an empty piece, which
            // is still routed but not logged.
            String[] szActions = e.Action.Split(";".ToCharArray());
            foreach (String szAction in szActions)
            {
                OpenCNC.Forms.ActionEventArgs pArgs;
                ActionRouter.Result pResult;
                int nIdx;
                string szOri;
                bool bResult;
                pArgs = new OpenCNC.Forms.ActionEventArgs(szAction);

                if (szAction != "") Log.PostActionLog(szAction);
                //1.To Router, and if it has no handler then process next
                pResult = Sys.ActionRouter.Process(sender, szAction);
                // Only the router's ProcessDone ends handling; any other result falls through to
                // the handlers below.
                if (pResult != ActionRouter.Result.ProcessDone)
                {
                    //2.Redifine new ActionName
                    nIdx = szAction.IndexOf("_");
                    szOri = szAction;
                    if (nIdx != -1)
                    {
                        // The text before the first underscore becomes the handler key, so
                        // "Open_1" gives "OPEN". A name without an underscore keeps its original
                        // case.
                        szOri = szAction.ToUpper().Substring(0, nIdx);
                    }

                    //3.To SpecialSimpleActionHandler, and if it has no handler then process next
                    bResult = m_pSpecialAction.ProcessHighPriorityAction(szOri, sender, pArgs);
                    if (!bResult)
                    {
                        //4.To ScreenManager, and if it has no handler then process next
                        bResult = Sys.ScreenManager.ProcessAction(sender, pArgs, szOri);
                        if (!bResult)
                        {
                            //5.To SpecialSimpleActionHandler, and if it has no handler then process next
                            bResult = m_pSpecialAction.ProcessAction(szOri, sender, pArgs);
                            if (!bResult)
                            {
                                //6.ActiveScreen process
                                if (Sys.ScreenManager.ActiveScreen != null)
                                {
                                    Sys.ScreenManager.ActiveScreen.ProcessAction(sender, pArgs);
                                }
                            }
                        }
                    }
                }
            }
        }

        private bool CheckActionAuthority(String szActions)
        {
            // An empty string fails at once, so ProcessOld does nothing for it.
            if (szActions.Length == 0) return false;

            //String[],  0 : Fenu  1: Action  ....
            String[] szDo = szActions.Split(";".ToCharArray());
            foreach (String szAction in szDo)
            {
                if (!AuthoManager.CheckActionValid(szAction))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
