// Example plug-in (built beside the tests, not shipped in res/): the host (PluginService) loads this
// DLL from <res>\Common\Plugin\Dll\ as named in Plugin.config, ScreenManager adds its screen under
// the config's Name, and CUSTOMPLUGIN_<Name> shows it; on show it puts its title through PluginAPI.
// ExampleAction is an extension DLL action (DllAction.config, fired by DLL_<ID>): it puts a hint.
// CallenoLibrary.ActionRouter is the optional router (this DLL copied to <maker res>\Common\DllAction\Dll\ActionRouter.dll):
// it sees every action first; it takes EXAMPLEROUTE (puts a hint, 1 = done) and passes the rest on (0).
using System.Windows.Forms;
using Calleno.IPlugins;
using Calleno.MMICommon;
using Calleno.Plugins;

namespace ExamplePlugin
{
    public class ExamplePlugin : IPlugin
    {
        readonly ExampleScreen m_Screen = new ExampleScreen();
        public ScreenBase PluginScreen { get { return m_Screen; } }
    }

    public class ExampleScreen : ScreenBase
    {
        readonly Label m_lab = new Label();

        public ExampleScreen() { ScreenName = "ExamplePlugin"; }

        protected override void On_Init()
        {
            m_lab.Text = "Example plug-in";
            m_lab.Dock = DockStyle.Fill;
            Controls.Add(m_lab);
        }

        protected override void On_Show() { PluginAPI.Backgnd.Title = "Example plug-in"; }
    }

    public class ExampleAction
    {
        public void Run(DllActionParameter p) { PluginAPI.Backgnd.Hint = "Example DllAction on " + p.Screen.GetType().Name; }
    }
}

namespace CallenoLibrary
{
    public class ActionRouter
    {
        public int ProcessAction(ScreenBase sender, string szAction)
        {
            if (szAction != "EXAMPLEROUTE") return 0;
            PluginAPI.Backgnd.Hint = "Example router on " + sender.GetType().Name;
            return 1;
        }
    }
}
