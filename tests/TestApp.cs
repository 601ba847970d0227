using System;
using System.Collections.Generic;
using System.Threading;
using Calleno.OpenCNC.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC.Forms;
using Control = System.Windows.Forms.Control;

namespace MMICommon.Tests
{
    /// <summary>
    /// Starts the program once for all tests as MMI.exe does (Startup.Run, on a UI thread of its
    /// own, with the single-instance check skipped) and runs test code on that thread.
    /// </summary>
    internal static class TestApp
    {
        static Form s_Form;

        public static void Start()
        {
            if (s_Form != null) return;
            MMI_Thread ui = new MMI_Thread(() => Calleno.MMICommon.Startup.Startup.Run(new[] { "0", "1" }));
            ui.IsBackground = true;
            ui.Start();
            for (int i = 0; i < 600 && s_Form == null; i++)
            {
                MMI_Thread.Sleep(100);
                if (Application.OpenForms.Count > 0 && Application.OpenForms[0].IsHandleCreated && Sys.ScreenManager != null)
                    s_Form = Application.OpenForms[0];
            }
            if (s_Form == null) throw new TimeoutException("the main window did not come up");
            MMI_Thread.Sleep(1000);
        }

        public static T Ui<T>(Func<T> f) { return (T)s_Form.Invoke(f); }

        public static void Ui(Action a) { s_Form.Invoke(a); }

        /// <summary>Fires an action as a soft key or page does, then lets the timers run.</summary>
        public static void Act(string szAction, int nWaitMs = 500)
        {
            Ui(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs(szAction)));
            MMI_Thread.Sleep(nWaitMs);
        }

        /// <summary>Back to the first screen and the main soft keys, as the hot keys do first.</summary>
        public static void Home()
        {
            Ui(() => { Sys.ScreenManager.RestoreActiveScreenStack(); Sys.ActionCenter.ChangeFenu("main"); });
            MMI_Thread.Sleep(300);
        }

        public static ScreenBase Active { get { return Ui(() => Sys.ScreenManager.ActiveScreen); } }

        /// <summary>A component property ("Name.Prop") of the active screen's pages.</summary>
        public static string Prop(string szNameProp)
        {
            return Ui(() =>
            {
                string szName = szNameProp.Substring(0, szNameProp.LastIndexOf('.'));
                foreach (OCBrowser b in Browsers(Sys.ScreenManager.ActiveScreen))
                    if (b.get_ComponentProperty(szName + ".Name") != "")
                        return b.get_ComponentProperty(szNameProp);
                return null;
            });
        }

        static IEnumerable<OCBrowser> Browsers(Control c)
        {
            foreach (Control child in c.Controls)
            {
                if (child is OCBrowser) yield return (OCBrowser)child;
                foreach (OCBrowser b in Browsers(child)) yield return b;
            }
        }
    }
}
