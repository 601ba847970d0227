/*
 * Keeps one shared instance of each MMI service in static fields and hands them out through
 * read-only properties, three public and the rest internal to the assembly. Init builds all ten
 * services. Until it runs, every property returns null, and calling it again replaces each
 * instance with a new one.
 */
using System;
using Calleno.MMICommon.GlobalObject;
using Calleno.MMICommon.ActionSpace;

namespace Calleno.MMICommon
{
    public sealed class Sys
    {
        static internal IntPtr InstanceHandle;
        static private StdFenubar m_pStdFenubar;
        static private BackgndBrowser m_pBackgndBrowser;
        static private ScreenManager m_pScreenManager;
        static private ScreenSaver m_pScreenSaver;
        static private ActionCenter m_pActionCenter;
        static private MMI_DNC m_pDNC;
        static private CncEvent m_pCncEvent;
        static private TimerManager m_pTimerManager;
        static private BackgndActionList m_pBackgndActionList;
        static private ActionRouter m_pActionRouter;

        public static StdFenubar Fenubar { get { return m_pStdFenubar; } }
        public static BackgndBrowser BackgndBrowser { get { return m_pBackgndBrowser; } }
        public static CncEvent CncEvent { get { return m_pCncEvent; } }
        
        static internal ActionCenter ActionCenter { get { return m_pActionCenter; } }
        static internal ScreenManager ScreenManager { get { return m_pScreenManager; } }
        static internal ScreenSaver ScreenSaver { get { return m_pScreenSaver; } }
        static internal MMI_DNC MMI_DNC { get { return m_pDNC; } }
        static internal BackgndActionList BackgndActionList { get { return m_pBackgndActionList; } }
        static internal TimerManager Timer { get { return m_pTimerManager; } }
        static internal ActionRouter ActionRouter { get { return m_pActionRouter; } }
        
        /// <summary>
        /// Services are created in this order, CncEvent first and ActionRouter last. A constructor
        /// that reaches another service through these properties gets null for any service not yet
        /// built.
        /// </summary>
        static internal void Init()
        {
            m_pCncEvent = new CncEvent();
            m_pTimerManager = new TimerManager();
            m_pScreenSaver = new ScreenSaver();
            m_pScreenManager = new ScreenManager();
            m_pActionCenter = new ActionCenter();
            m_pStdFenubar = new StdFenubar();
            m_pBackgndBrowser = new BackgndBrowser();
            m_pDNC = new MMI_DNC();
            m_pBackgndActionList = new BackgndActionList();
            m_pActionRouter = new ActionRouter();
        }
    }
}
