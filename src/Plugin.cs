/*
 * Wraps a PluginService: the constructor loads every plugin once, and GetAllPlugin fetches the
 * current map keyed by PluginCollection, keeps it in m_Plugins and returns it.
 */
using System.Collections.Generic;
using Calleno.IPlugins;

namespace Calleno.MMICommon
{
    class Plugin
    {
        #region data member
        private PluginService m_Ps;
        private Dictionary<PluginCollection, IPlugin> m_Plugins;
        #endregion
        public Plugin()
        {
            m_Ps = new PluginService();
            m_Ps.LoadAllPlugin();
        }
        #region API
        public Dictionary<PluginCollection, IPlugin> GetAllPlugin()
        {
            m_Plugins = m_Ps.GetAllPlugin();
            return m_Plugins;
        }
        #endregion

    }
}
