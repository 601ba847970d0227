using System.Collections.Generic;
using Calleno.MMICommon;

namespace Calleno.IPlugins
{
    /// <summary>
    /// Implemented by a plugin class (Plugin.config: Name, Type, File); its screen is added to the
    /// screen manager under the plugin name.
    /// </summary>
    public interface IPlugin
    {
        ScreenBase PluginScreen { get; }
    }

    /// <summary>
    /// Plugin service provider (PluginService).
    /// </summary>
    internal interface IPluginService
    {
        void AddPlugin(string szPluginname, string szPluginType, string szPluginfile, string szPlugindescription);
        void RemovePlugin(string szPluginname);
        IPlugin GetPlugin(string szPluginname);
        Dictionary<PluginCollection, IPlugin> GetAllPlugin();
        void LoadAllPlugin();
        bool LoadPlugin(string szPluginname);
        bool UnLoadPlugin(string szPluginname);
        bool Contains(string szPluginname);
        string[] GetAllPluginNames();
    }
}
