/*
 * Holds one plugin's descriptive and location fields as plain public strings, with no behavior.
 */
using System;

namespace Calleno.IPlugins
{
    internal class PluginCollection
    {
        public string ID;
        public string Name;
        public string Type;
        public string File;
        public string Description;
        public string Directory;
    }
}
