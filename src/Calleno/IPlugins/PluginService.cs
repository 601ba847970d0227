/*
 * Keeps a registry of plugins described in Plugin.config files under each resource root. Each
 * plugin is keyed by a PluginCollection descriptor, and its instance stays null until it is
 * loaded. When plugins are enabled, the constructor collects the config paths that exist and reads
 * each file's Plugins section into m_Plugins, where the first entry with a given name wins.
 * LoadPlugin and LoadAllPlugin then load the assembly at Directory plus File and create the named
 * Type by reflection. AddPlugin and RemovePlugin rewrite the config files on disk but leave
 * m_Plugins untouched, and every method shares the single XmlDocument m_Doc.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Calleno.IPlugins
{
    internal class PluginService : IPluginService
    {
        #region "Member Variable"
        // Contains a dictionary of all plugins.
        private Dictionary<PluginCollection, IPlugin> m_Plugins = new Dictionary<PluginCollection,IPlugin> ();

        #endregion

        #region "Constructor"
        /// <summary>
        /// Each Load replaces the whole content of this shared document, so the methods use it one
        /// after another and never hold two files at once. With a null XmlResolver, external DTDs
        /// or entities named in a config file are not fetched.
        /// </summary>
        private System.Xml.XmlDocument m_Doc = new System.Xml.XmlDocument() { XmlResolver = null };
        /// <summary>
        /// Holds only the config paths found at construction, in the order of ListRes. That order
        /// decides which file wins when two files use the same plugin name.
        /// </summary>
        private List<string> m_szListPluginconfigpath = new List<string>();
        public PluginService()
        {
            // With plugins disabled, the path list and dictionary stay empty, so AddPlugin and
            // RemovePlugin touch no file and GetPlugin returns null.
            if (!Calleno.MMICommon.Machine.isEnablePlugIn)
                return;
            for (int i = 0; i < MMICommon.Paths.Res.ListRes.Count; i++)
            {
                // For a root R, the path checked is R\Common\Plugin\Config\Plugin.config, and
                // roots without that file are skipped.
                if (System.IO.File.Exists(MMICommon.Paths.Res.ListRes[i] + "\\Common\\Plugin\\Config\\Plugin.config"))
                    m_szListPluginconfigpath.Add(MMICommon.Paths.Res.ListRes[i] + "\\Common\\Plugin\\Config\\Plugin.config");
            }
            // Must run after the path list is filled, because it reads only the files in that
            // list.
            this.GetPluginSections();
        }
        #endregion

        #region IPluginService Interface Implmentation
        /// <summary>
        /// Adds new plugin into service provider...
        /// </summary>
        /// <param name="szPluginname"></param>
        public void AddPlugin(string szPluginname, string szPluginType, string szPluginfile, string szPlugindescription)
        {
            try
            {
                // The same Plugin element is written into every config file that was found, not
                // just one.
                for (int i = 0; i < m_szListPluginconfigpath.Count; i++)
                {
                    m_Doc.Load(m_szListPluginconfigpath[i]);

                    System.Xml.XmlNode root = m_Doc.DocumentElement;
                    System.Xml.XmlNodeList Level1 = root.ChildNodes;

                    for (int i1 = 0; i1 < Level1.Count; i1++)
                    {
                        System.Xml.XmlNode Level2 = Level1[i1];
                        // Each top-level child named Plugins gets its own new element, and an
                        // entry with the same Name is not looked for first, so repeated calls
                        // append repeated entries.
                        if (Level2.Name == "Plugins")
                        {
                            System.Xml.XmlElement Plugin = (System.Xml.XmlElement)m_Doc.CreateElement("Plugin");
                            System.Xml.XmlAttribute xa = (System.Xml.XmlAttribute)m_Doc.CreateAttribute("Name");
                            xa.Value = szPluginname;
                            Plugin.SetAttributeNode(xa);
                            System.Xml.XmlAttribute xa1 = (System.Xml.XmlAttribute)m_Doc.CreateAttribute("Type");
                            xa1.Value = szPluginType;
                            Plugin.SetAttributeNode(xa1);
                            System.Xml.XmlAttribute xa2 = (System.Xml.XmlAttribute)m_Doc.CreateAttribute("File");
                            xa2.Value = szPluginfile;
                            Plugin.SetAttributeNode(xa2);
                            System.Xml.XmlAttribute xa3 = (System.Xml.XmlAttribute)m_Doc.CreateAttribute("Description");
                            xa3.Value = szPlugindescription;
                            Plugin.SetAttributeNode(xa3);
                            // Only the XML changes; m_Plugins gains nothing until a new
                            // PluginService reads the files again.
                            Level2.AppendChild((System.Xml.XmlNode)Plugin);
                        }
                    }
                    // An exception in one file stops the loop, but the files saved before it keep
                    // the new entry.
                    m_Doc.Save(m_szListPluginconfigpath[i]);
                }
            }
            catch (System.Exception ex)
            {
                // Errors are shown to the user and not rethrown, so the caller gets no sign of
                // failure.
                MMICommon.ShowMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes the specified plugin from service provider...
        /// </summary>
        /// <param name="szPluginname"></param>
        public void RemovePlugin(string szPluginname)
        {
            try
            {

                // Each file is loaded, edited and saved on its own, so walking the list backwards
                // gives the same result as walking it forwards.
                for (int i = m_szListPluginconfigpath.Count-1; i >= 0; i--)
                {
                    m_Doc.Load(m_szListPluginconfigpath[i]);

                    System.Xml.XmlNode root = m_Doc.DocumentElement;
                    System.Xml.XmlNodeList Level1 = root.ChildNodes;

                    for (int i1 = 0; i1 < Level1.Count; i1++)
                    {
                        System.Xml.XmlNode Level2 = Level1[i1];
                        if (Level2.Name == "Plugins")
                        {
                            System.Xml.XmlNodeList Level3 = Level2.ChildNodes;
                            if (Level3.Count > 0)
                            {

                                // Goes backwards because ChildNodes is a live list. Removing a
                                // node moves later siblings down one index, so a forward loop
                                // would skip the node after each removal.
                                for (int i2 = Level3.Count - 1; i2 >= 0; i2--)
                                {
                                    // Children of Plugins that are not elements are skipped.
                                    System.Xml.XmlElement Plugin = Level3[i2] as System.Xml.XmlElement;
                                    if (Plugin == null)
                                        continue;
                                    // Every element with a matching Name is removed, not only the
                                    // first one.
                                    if (Plugin.GetAttribute("Name") == szPluginname)
                                    {
                                        Level2.RemoveChild((System.Xml.XmlNode)Plugin);
                                    }
                                }
                            }

                        }
                    }
                    // The file is saved even when nothing matched.
                    m_Doc.Save(m_szListPluginconfigpath[i]);
                }
            }
            catch (System.Exception ex)
            {
                MMICommon.ShowMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the IPlugin assoiciated with service provider...
        /// </summary>
        /// <param name="szPluginname"></param>
        /// <returns></returns>
        public IPlugin GetPlugin(string szPluginname)
        {
            IPlugin iPlugin = null;
            try
            {
                // There is no break, so if several keys share the name, the last one seen wins. A
                // name that is unknown or not yet loaded gives null.
                foreach (PluginCollection pluginCollection in m_Plugins.Keys)
                {
                    if (pluginCollection.Name == szPluginname)
                        iPlugin = m_Plugins[pluginCollection];
                }
            }
            catch (System.Exception ex)
            {
                MMICommon.ShowMessageBox.Show(ex.Message);
            }

            return iPlugin; 
        }

        /// <summary>
        /// Returns the dictionary of all plugins...
        /// </summary>
        /// <returns></returns>
        public Dictionary<PluginCollection, IPlugin> GetAllPlugin()
        {
            // Returns the live dictionary itself, so changes a caller makes show up in this
            // service.
            return m_Plugins;
        }

        /// <summary>
        /// Loads all the plugin inside the service provider...
        /// </summary>
        public void LoadAllPlugin()
        {
            try
            {
                // Enumerates a copy so that writing m_Plugins[key] inside the loop does not change
                // the collection being walked.
                Dictionary<PluginCollection, IPlugin> tempPlugin = new Dictionary<PluginCollection, IPlugin>(m_Plugins);
                Assembly fileassembly;
                Type type;
                IPlugin iPlugin;
                // A failing module is reported and stays null; the loop goes on with the
                // modules after it.
                foreach(PluginCollection pluginCollection in tempPlugin.Keys)
                {
                    try
                    {
                    // Directory always ends in a backslash, so for example "Plugin\" plus "X.dll"
                    // gives the relative path "Plugin\X.dll".
                    fileassembly = Assembly.LoadFrom(pluginCollection.Directory + pluginCollection.File);
                    // GetType gives null for an unknown type name, so CreateInstance then throws,
                    // and the inner catch reports it.
                    type = fileassembly.GetType(pluginCollection.Type);
                    // Needs a public parameterless constructor, and the cast throws if the type
                    // does not implement IPlugin.
                    iPlugin = (IPlugin)Activator.CreateInstance(type);
                    // Loading again replaces any earlier instance with a new one.
                    m_Plugins[pluginCollection] = iPlugin;
                    }
                    catch (System.Exception ex1)
                    {
                        MMICommon.ShowMessageBox.Show(ex1.Message);
                    }
                }
            }
            catch (System.Exception ex)
            {
                MMICommon.ShowMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the specified plugin inside service provider...
        /// </summary>
        /// <param name="szPluginname"></param>
        /// <returns></returns>
        public bool LoadPlugin(string szPluginname)
        {
            bool bFlag = false;
            try
            {
                Assembly fileassembly;
                Type type;
                IPlugin iPlugin;
                // Stops at the first matching name right after writing to the dictionary, so
                // enumeration does not continue after that change. If no name matches, it returns
                // false.
                foreach (PluginCollection pluginCollection in m_Plugins.Keys)
                {
                    if (pluginCollection.Name == szPluginname)
                    {
                        fileassembly = Assembly.LoadFrom(pluginCollection.Directory + pluginCollection.File);
                        type = fileassembly.GetType(pluginCollection.Type);
                        iPlugin = (IPlugin)Activator.CreateInstance(type);
                        m_Plugins[pluginCollection] = iPlugin;
                        bFlag = true;
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The entry keeps whatever value it had before the failed load.
                bFlag = false;
                MMICommon.ShowMessageBox.Show(ex.Message);
            }
            return bFlag;
        }

        /// <summary>
        /// Unloads specified plugin instance...
        /// </summary>
        /// <param name="szPluginname"></param>
        /// <returns></returns>
        public bool UnLoadPlugin(string szPluginname)
        {
            bool bFlag = false;
            try
            {
                // GetPlugin catches its own exceptions, so this call does not throw and bFlag
                // becomes true for any name, while m_Plugins stays as it is.
                this.GetPlugin(szPluginname);
                bFlag = true;
            }
            catch (System.Exception ex)
            {
                MMICommon.ShowMessageBox.Show(ex.Message);
            }

            return bFlag;
        }

        /// <summary>
        /// Determines wether the specified plugin is present in the plugin collection or not...
        /// </summary>
        /// <param name="szPluginname"></param>
        /// <returns></returns>
        public bool Contains(string szPluginname)
        {
            // Compares names case-sensitively, for example "Demo" does not match "demo".
            List<string> lstPluginNames = new List<string>();
            foreach (PluginCollection pluginCollection in m_Plugins.Keys)
            {
                lstPluginNames.Add(pluginCollection.Name);
            }

            return lstPluginNames.Contains(szPluginname);
        }

        /// <summary>
        /// Returns the list of all plugins name...
        /// </summary>
        /// <returns></returns>
        public string[] GetAllPluginNames()
        {
            // Names come back in the order the dictionary enumerates its keys.
            List<string> lstPluginNames = new List<string>();
            foreach (PluginCollection pluginCollection in m_Plugins.Keys)
            {
                lstPluginNames.Add(pluginCollection.Name);
            }

            return lstPluginNames.ToArray(); 
        }
        #endregion

        /// <summary>
        /// Gets all the plugin sections from configuration file...
        /// </summary>
        private void  GetPluginSections()
    {
            try
        {
                    // With no config files, the dictionary stays empty.
                    if(m_szListPluginconfigpath.Count <= 0)return;
                    for (int i = 0; i < m_szListPluginconfigpath.Count;i++)
                    {

                         m_Doc.Load(m_szListPluginconfigpath[i]);

            System.Xml.XmlNode root = m_Doc.DocumentElement;
            System.Xml.XmlNodeList Level1 = root.ChildNodes;
           
            for (int i1 = 0; i1 < Level1.Count; i1++)
            {
                    System.Xml.XmlNode Level2 = Level1[i1];
                    if (Level2.Name == "Plugins")
                    {
                        System.Xml.XmlNodeList Level3 = Level2.ChildNodes;
                        if (Level3.Count > 0)
                        {
                            for (int i2 = 0; i2 < Level3.Count; i2++)
                            {
                                System.Xml.XmlElement Plugin = Level3[i2] as System.Xml.XmlElement;
                                // Children of Plugins that are not elements, such as comments or
                                // text nodes, are skipped.
                                if (Plugin == null)
                                    continue;
                                PluginCollection pluginCollection = new PluginCollection();
                                pluginCollection.Name= Plugin.GetAttribute("Name");
                                pluginCollection.Type= Plugin.GetAttribute("Type");
                                pluginCollection.File= Plugin.GetAttribute("File");
                                pluginCollection.Description = Plugin.GetAttribute("Description");
                                // ToUpper makes the test case-insensitive. Every path added by the
                                // constructor contains \Common\Plugin, so those paths take the
                                // else branch.
                                if (m_szListPluginconfigpath[i].ToUpper().IndexOf("\\COMMON\\PLUGIN") < 0)
                                {
                                    pluginCollection.Directory = "Plugin\\";
                                }
                                else
                                {
                                    // For R\Common\Plugin\Config\Plugin.config, GetDirectoryName
                                    // gives R\Common\Plugin\Config, and Replace turns it into
                                    // R\Common\Plugin\Dll\. Replace changes every "Config" in the
                                    // path, including any in R.
                                    pluginCollection.Directory = System.IO.Path.GetDirectoryName(m_szListPluginconfigpath[i]).Replace("Config", "Dll\\");
                                }

                                    // A name already registered, from an earlier file or earlier
                                    // in this file, is ignored, so the first description of each
                                    // name is kept.
                                    bool bFlag = false;
                                    foreach (PluginCollection pluginCollection1 in m_Plugins.Keys)
                                    {
                                        if (pluginCollection1.Name == pluginCollection.Name)
                                        { 
                                            bFlag = true;
                                            break;
                                        }
                                    }

                                    if (!bFlag)
                                    {

                                        // The null value marks the plugin as known but not yet
                                        // loaded.
                                        m_Plugins.Add(pluginCollection, null);
                                    }
                            }
                        }
                       
                    }
            }
            }
}
            catch (System.Exception ex)
            {
                // A malformed file stops the reading of the files after it, while entries already
                // added stay in m_Plugins.
                MMICommon.ShowMessageBox.Show(ex.Message);
            }
        }
    }
}
