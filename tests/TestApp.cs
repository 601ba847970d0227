using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Calleno.OpenCNC.Threading;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon;
using Calleno.MMICommon.Dialog;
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
            // Each run starts from fresh device disks (\DiskC with the controller's data, \DiskA), whatever an earlier run wrote there.
            foreach (string szDisk in new[] { "/DiskC", "/DiskA" })
                if (System.IO.Directory.Exists(szDisk)) System.IO.Directory.Delete(szDisk, true);
            // Each run starts from the same trial, whatever an earlier run left in the controller's data.
            SetUseTime(TrialHours * 3600L);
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
            // The controller runs a trial: the first one-second tick shows its countdown, answered as the
            // operator does. The full hint also comes at the next three cycle starts (MMIState.m_nCountDownTimes
            // < 4); the tests' operator has read it by then.
            Form box = null;
            for (int i = 0; i < 100 && box == null; i++)
            {
                MMI_Thread.Sleep(100);
                box = Ui(() => Application.OpenForms.OfType<Frm_MMIMessageBox>().FirstOrDefault(f => f.Visible));
            }
            if (box == null) throw new TimeoutException("no use-time countdown at start");
            UseTimeHint = Ui(() => { string s = Texts(box); box.DialogResult = DialogResult.OK; return s; });
            object state = s_Form.GetType().GetField("m_mmiState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s_Form);
            Ui(() => state.GetType().GetField("m_nCountDownTimes", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(state, 4));
            MMI_Thread.Sleep(1000);
        }

        /// <summary>Hours of the trial each test run starts with (set on the stand-in before the start).</summary>
        public const int TrialHours = 720;
        /// <summary>The texts of the use-time countdown the start showed.</summary>
        public static string UseTimeHint;

        /// <summary>Sets the seconds of use time left in the controller stand-in (a test's own call).</summary>
        public static void SetUseTime(long nSeconds)
        {
            typeof(Cnc.UseTime).GetMethod("SetRemain", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { nSeconds });
        }

        /// <summary>
        /// Runs MMI.exe (args) in a copy of the test output prepared by prepare(folder), until done(folder)
        /// or 60 s; asserts it still runs, then ends it and removes the copy. The copy is a controller of its own:
        /// its folders are work/OpenCNC in the copy instead of \DiskC\OpenCNC.
        /// </summary>
        public static void RunCopy(string szArgs, Action<string> prepare, Func<string, bool> done)
        {
            string szOut = System.IO.Path.GetDirectoryName(typeof(Paths).Assembly.Location);
            string szDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mmi_" + Guid.NewGuid().ToString("N"));
            foreach (string f in System.IO.Directory.GetFiles(szOut, "*", System.IO.SearchOption.AllDirectories))
            {
                string szRel = f.Substring(szOut.Length + 1);
                if (szRel.StartsWith("work")) continue;
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.Combine(szDir, szRel)));
                System.IO.File.Copy(f, System.IO.Path.Combine(szDir, szRel));
            }
            System.Xml.XmlDocument settings = new System.Xml.XmlDocument();
            settings.Load(System.IO.Path.Combine(szDir, "CncSettings.xml"));
            ((System.Xml.XmlElement)settings.SelectSingleNode("/CncSettings/Dirs")).SetAttribute("Work", "work/OpenCNC");
            settings.Save(System.IO.Path.Combine(szDir, "CncSettings.xml"));
            prepare(szDir);
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("mono", "--debug MMI.exe " + szArgs)
            { WorkingDirectory = szDir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            System.Text.StringBuilder log = new System.Text.StringBuilder();
            using (System.Diagnostics.Process p = new System.Diagnostics.Process { StartInfo = psi })
            {
                p.OutputDataReceived += (o, e) => { lock (log) log.AppendLine(e.Data); };
                p.ErrorDataReceived += (o, e) => { lock (log) log.AppendLine(e.Data); };
                p.Start(); p.BeginOutputReadLine(); p.BeginErrorReadLine();
                try
                {
                    for (int i = 0; i < 600 && !p.HasExited && !done(szDir); i++) MMI_Thread.Sleep(100);
                    MMI_Thread.Sleep(2000);
                    NUnit.Framework.Assert.IsFalse(p.HasExited, "the program ended: " + log);
                }
                finally
                {
                    if (!p.HasExited) p.Kill();
                    p.WaitForExit(10000);
                    System.IO.Directory.Delete(szDir, true);
                }
            }
        }

        /// <summary>
        /// Runs the step with the turret option (32) on in the controller stand-in (a test's own call) and in the
        /// program as a start with it on leaves it (it reads the option once, at start): Machine.isEnableRotTurrent,
        /// the turret drives' vendors (queried once) and the turret screens with their actions. Puts all back after
        /// (the screens stay hidden, without their actions).
        /// </summary>
        public static void WithTurret(Action step)
        {
            MethodInfo set = typeof(Cnc.OptionProtect).GetMethod("SetOption", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo fRot = typeof(Machine.SerialServo).GetField("m_RotServoInfo", BindingFlags.NonPublic | BindingFlags.Static);
            object rot = fRot.GetValue(null);
            var actions = (Dictionary<string, ScreenBase.DoActionHandler>)typeof(ScreenManager).GetField("m_UniqueDoAction", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Sys.ScreenManager);
            ScreenBase[] screens = Ui(() =>
            {
                set.Invoke(null, new object[] { 32, Cnc.EOptionStatus.Enabled, 0 });
                Machine.isEnableRotTurrent = true;
                IServoInfo on = new RotServoInfo();
                on.QueryVenderID();
                on.UpdateAllAxisList();
                fRot.SetValue(null, on);
                ScreenBase[] a = { new Scr_RotCncParam(), new Scr_RotDiag() };
                foreach (ScreenBase scr in a) typeof(ScreenManager).GetMethod("AddScreen", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Sys.ScreenManager, new object[] { scr, s_Form });
                return a;
            });
            try { step(); }
            finally
            {
                Home();
                Ui(() =>
                {
                    foreach (string szKey in screens.SelectMany(scr => scr.UniqueActions.Keys)) actions.Remove(szKey);
                    fRot.SetValue(null, rot);
                    Machine.isEnableRotTurrent = false;
                    set.Invoke(null, new object[] { 32, Cnc.EOptionStatus.UnInstall, 0 });
                });
            }
        }

        public static T Ui<T>(Func<T> f) { return (T)s_Form.Invoke(f); }

        /// <summary>The controller reads its kept files again, as at its start (and after an install).</summary>
        public static void ReadControllerFiles()
        {
            Ui(() => typeof(Cnc).Assembly.GetType("Calleno.OpenCNC.CncFile").GetMethod("ReadAll", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
        }

        public static void Ui(Action a) { s_Form.Invoke(a); }

        /// <summary>Parameter nNo of serial drive nID as the drive answers it.</summary>
        public static object DriveParam(int nID, int nNo)
        {
            object v = null;
            Calleno.KrnlAPI.SerialServo.API.AxisParamGetValue(nID, nNo, ref v);
            return v;
        }

        /// <summary>Fires an action as a soft key or page does, then lets the timers run.</summary>
        public static void Act(string szAction, int nWaitMs = 500)
        {
            Ui(() => Sys.ActionCenter.ProcessOld(null, new ActionEventArgs(szAction)));
            MMI_Thread.Sleep(nWaitMs);
        }

        /// <summary>Presses and releases a soft key (F1.., Escape) as the keyboard does.</summary>
        public static void Key(Keys k)
        {
            Ui(() => { Sys.Fenubar.KeyDown(null, new KeyEventArgs(k)); Sys.Fenubar.KeyUp(null, new KeyEventArgs(k)); });
            MMI_Thread.Sleep(800);
        }

        /// <summary>Presses the soft keys in turn (F6 turns the page).</summary>
        public static void Keys(params Keys[] keys) { foreach (Keys k in keys) Key(k); }

        public static string Fenu { get { return Ui(() => Sys.Fenubar.ActiveFenu); } }

        /// <summary>The install soft keys an install or a restore disables until the restart.</summary>
        public static void EnableInstallKeys()
        {
            Ui(() => { foreach (string b in new[] { "InstallSoftware", "InstallImage", "RestoreSys", "importSysFile", "DeviceInstall" }) Sys.Fenubar.Button[b].Enable(); });
        }

        /// <summary>Back to the first screen and the main soft keys, as the hot keys do first.</summary>
        public static void Home()
        {
            Ui(() => { Sys.ScreenManager.RestoreActiveScreenStack(); Sys.ActionCenter.ChangeFenu("main"); });
            MMI_Thread.Sleep(300);
        }

        /// <summary>
        /// Runs the step while a watcher answers the windows it shows; returns the message box texts.
        /// A message box gets the answer (its labels are returned). With szDir given, a file dialog
        /// gets szDir (and szFile) as its choice and OK ("[its type name]" is returned). bAnyModal:
        /// every visible modal window is answered (one that is no file dialog as a message box);
        /// else only visible message boxes and (with szDir) file dialogs, modal or not.
        /// </summary>
        public static List<string> Answering(Action step, DialogResult answer = DialogResult.OK, string szDir = null, string szFile = "", bool bAnyModal = true)
        {
            List<string> prompts = new List<string>();
            bool bDone = false;
            MMI_Thread t = new MMI_Thread(() =>
            {
                while (!bDone)
                {
                    MMI_Thread.Sleep(100);
                    List<Form> forms = new List<Form>();
                    try { foreach (Form f in Application.OpenForms) forms.Add(f); } catch (InvalidOperationException) { }
                    // A box the program closes itself (a wait box) may be gone by the time it is answered.
                    foreach (Form f in forms.Where(f => f.Visible && (bAnyModal ? f.Modal : f is Frm_MMIMessageBox || (szDir != null && f is Frm_FileDialog))))
                        try { f.BeginInvoke((Action)(() =>
                        {
                            if (!f.Visible) return;
                            if (szDir != null && !(f is Frm_MMIMessageBox))
                            {
                                prompts.Add("[" + f.GetType().Name + "]");
                                FileDialogBox.SelectedDirPath = szDir;
                                FileDialogBox.SelectedFileName = szFile;
                                f.DialogResult = DialogResult.OK;
                            }
                            else
                            {
                                foreach (Control c in f.Controls) if (c is Label) prompts.Add(c.Text);
                                f.DialogResult = answer;
                            }
                        })); } catch (InvalidOperationException) { }
                }
            });
            t.IsBackground = true;
            t.Start();
            try { step(); }
            finally { bDone = true; t.Join(); }
            return prompts;
        }

        /// <summary>
        /// Runs the step on the UI thread and answers the modal dialogs it opens in turn (a string:
        /// typed into the dialog's InputValue, "Cancel"/"No"/"Yes" pick that answer, else OK; an
        /// Action: done on the dialog, which it closes). Returns the texts the dialogs showed.
        /// </summary>
        public static string AnsweringInTurn(Action step, params object[] answers)
        {
            Form main = Ui(() => Application.OpenForms[0]);
            IAsyncResult r = main.BeginInvoke(step);
            string szShown = "";
            foreach (object answer in answers)
            {
                Form dlg = null;
                for (int i = 0; i < 100 && dlg == null; i++)
                {
                    MMI_Thread.Sleep(100);
                    dlg = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible));
                }
                NUnit.Framework.Assert.That(dlg, NUnit.Framework.Is.Not.Null, "no dialog for " + answer);
                Ui(() =>
                {
                    szShown += Texts(dlg) + "\n";
                    if (answer is Action<Form>) { ((Action<Form>)answer)(dlg); return; }
                    string s = (string)answer;
                    var p = dlg.GetType().GetProperty("InputValue");
                    if (p != null && p.CanWrite) p.SetValue(dlg, s, null);
                    dlg.DialogResult = s == "Cancel" ? DialogResult.Cancel : s == "No" ? DialogResult.No : s == "Yes" ? DialogResult.Yes : DialogResult.OK;
                });
                MMI_Thread.Sleep(300);
            }
            NUnit.Framework.Assert.That(r.AsyncWaitHandle.WaitOne(120000), NUnit.Framework.Is.True, "a dialog is left open after " + szShown);
            main.EndInvoke(r);
            MMI_Thread.Sleep(500);
            return szShown;
        }

        /// <summary>The texts a control and its children show (with the items of lists).</summary>
        public static string Texts(Control c)
        {
            string s = c.Text + " ";
            if (c is ListBox) s += string.Join(" ", ((ListBox)c).Items.Cast<object>()) + " ";
            if (c is ListView) s += string.Join(" ", ((ListView)c).Items.Cast<ListViewItem>().SelectMany(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>()).Select(i => i.Text)) + " ";
            return s + string.Join(" ", c.Controls.Cast<Control>().Select(Texts));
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

        /// <summary>The pages (browsers) inside c, at any depth.</summary>
        public static IEnumerable<OCBrowser> Browsers(Control c)
        {
            foreach (Control child in c.Controls)
            {
                if (child is OCBrowser) yield return (OCBrowser)child;
                foreach (OCBrowser b in Browsers(child)) yield return b;
            }
        }
    }

    /// <summary>A fixture of tests through the running program: each test starts and ends on the first screen.</summary>
    public abstract class AppFixture
    {
        [NUnit.Framework.SetUp]
        public void StartAtHome() { TestApp.Start(); TestApp.Home(); }

        [NUnit.Framework.TearDown]
        public void BackHome() { TestApp.Home(); }
    }

    /// <summary>An AppFixture whose tests get a new empty folder, m_szDir, removed after each test.</summary>
    public abstract class TempDirFixture : AppFixture
    {
        protected string m_szDir;

        [NUnit.Framework.SetUp]
        public void MakeDir()
        {
            m_szDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "s7_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            System.IO.Directory.CreateDirectory(m_szDir);
        }

        [NUnit.Framework.TearDown]
        public void RemoveDir() { System.IO.Directory.Delete(m_szDir, true); }
    }
}
