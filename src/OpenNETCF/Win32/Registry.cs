/*
 * Wraps the four predefined registry roots and writes registry subtrees out as XML. Each Dump
 * method opens the listed subkeys under one root and walks them depth-first, adding one RegValue
 * element per value with action SetValue, key set to the root name and subkey set to the path
 * below the root. The list-based methods append to the caller's WindowsRegistry element and return
 * it, while DumpPrdMMIResRegistry creates its own.
 */
using Calleno.MMICommon;
using System;
using System.Xml;

namespace OpenNETCF.Win32
{
	internal class Registry
	{
		/// <summary>
		/// Each root wraps a handle from RootKeys and is named with a leading backslash, which the
		/// Dump methods strip from Key.Name.
		/// </summary>
		public static readonly RegistryKey LocalMachine  = new RegistryKey((uint)RootKeys.LocalMachine, "\\HKEY_LOCAL_MACHINE", true, true);
		public static readonly RegistryKey CurrentUser   = new RegistryKey((uint)RootKeys.CurrentUser, "\\HKEY_CURRENT_USER", true, true);
		public static readonly RegistryKey ClassesRoot   = new RegistryKey((uint)RootKeys.ClassesRoot, "\\HKEY_CLASSES_ROOT", true, true);
		public static readonly RegistryKey Users         = new RegistryKey((uint)RootKeys.Users, "\\HKEY_USERS", true, true);

		/// <summary>
		/// Standard Win32 predefined root key handle values.
		/// </summary>
		private enum RootKeys : uint
		{
            ClassesRoot = 0x80000000,
            CurrentUser = 0x80000001,
            LocalMachine = 0x80000002,
            Users = 0x80000003,
		}

        #region Calleno
        /// <summary>
        /// Listed keys are opened writable; a path that does not exist yields null, which DumpKey
        /// skips, so missing keys add nothing.
        /// </summary>
        public static XmlElement DumpWindowsLocalMachneRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node, System.Collections.Generic.List<string> KeysList)
        {
            for (int i = 0; i < KeysList.Count; i++)
            {
                string KeyPath = KeysList[i];
                RegistryKey RootKey = Registry.LocalMachine.OpenSubKey(KeyPath, true);
                DumpKey(RootKey, TargetXML, WindowsRegistry_Node);
            }
            return WindowsRegistry_Node;
        }

        /// <summary>
        /// Returns an empty WindowsRegistry element when the key is missing, so callers always
        /// receive an element.
        /// </summary>
        public static XmlElement DumpPrdMMIResRegistry(XmlDocument TargetXML, string szPrdMMIResKeyPath)
        {
            XmlElement WindowsRegistry_Node = TargetXML.CreateElement("WindowsRegistry");

            RegistryKey RootKey = Registry.LocalMachine.OpenSubKey(szPrdMMIResKeyPath, true);
            if (RootKey == null)
                return WindowsRegistry_Node;

            DumpKey(RootKey, TargetXML, WindowsRegistry_Node);

            return WindowsRegistry_Node;
        }

        public static XmlElement DumpWindowsClassesRootRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node, System.Collections.Generic.List<string> KeysList)
        {
            for (int i = 0; i < KeysList.Count; i++)
            {
                string KeyPath = KeysList[i];
                RegistryKey RootKey = Registry.ClassesRoot.OpenSubKey(KeyPath, true);
                DumpClassesRootKey(RootKey, TargetXML, WindowsRegistry_Node);
            }
            return WindowsRegistry_Node;
        }

        public static XmlElement DumpWindowsCurrentUserRegistry(XmlDocument TargetXML, XmlElement WindowsRegistry_Node, System.Collections.Generic.List<string> KeysList)
        {
            for (int i = 0; i < KeysList.Count; i++)
            {
                string KeyPath = KeysList[i];
                RegistryKey RootKey = Registry.CurrentUser.OpenSubKey(KeyPath, true);
                DumpCurrentUserKey(RootKey, TargetXML, WindowsRegistry_Node);
            }
            return WindowsRegistry_Node;
        }

        /// <summary>
        /// Writes the key's own values before recursing into its subkeys, so a parent's entries
        /// come before its children's in the XML.
        /// </summary>
        private static void DumpKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null)
                return;

            // Turns the full name into a path below the root: \HKEY_LOCAL_MACHINE\SOFTWARE\A
            // becomes SOFTWARE\A.
            string strSubKey = Key.Name.Replace("\\HKEY_LOCAL_MACHINE\\", "");

            string[] ValueNames = Key.GetValueNames();
            // ValueCount bounds the loop over the names from GetValueNames, so the two must agree;
            // the same holds for SubKeyCount below.
            for (int i = 0; i < Key.ValueCount; i++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");

                object value = Key.GetValue(ValueNames[i]);
                string type = Key.GetType(ValueNames[i]);

                RegValue_Node.SetAttribute("name", ValueNames[i]);
                RegValue_Node.SetAttribute("key", "HKEY_LOCAL_MACHINE");
                RegValue_Node.SetAttribute("subkey", strSubKey);
                RegValue_Node.SetAttribute("type", type);
                // The value is written as its ToString() text, next to the type string from
                // GetType.
                RegValue_Node.SetAttribute("value", value.ToString());
                RegValue_Node.SetAttribute("action", "SetValue");

                WindowsRegistry_Node.AppendChild(RegValue_Node);
            }

            string[] SubKeyNames = Key.GetSubKeyNames();
            for (int i = 0; i < Key.SubKeyCount; i++)
            {
                RegistryKey SubKey = Key.OpenSubKey(SubKeyNames[i]);
                // Subkeys recurse into the same target element, so the whole subtree ends up flat
                // under one WindowsRegistry node.
                DumpKey(SubKey, TargetXML, WindowsRegistry_Node);
            }
        }

        /// <summary>
        /// Same walk as DumpKey, but with HKEY_CLASSES_ROOT as the key attribute and the prefix
        /// that is stripped.
        /// </summary>
        private static void DumpClassesRootKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null)
                return;

            string strSubKey = Key.Name.Replace("\\HKEY_CLASSES_ROOT\\", "");

            string[] ValueNames = Key.GetValueNames();
            for (int i = 0; i < Key.ValueCount; i++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");

                object value = Key.GetValue(ValueNames[i]);
                string type = Key.GetType(ValueNames[i]);

                RegValue_Node.SetAttribute("name", ValueNames[i]);
                RegValue_Node.SetAttribute("key", "HKEY_CLASSES_ROOT");
                RegValue_Node.SetAttribute("subkey", strSubKey);
                RegValue_Node.SetAttribute("type", type);
                RegValue_Node.SetAttribute("value", value.ToString());
                RegValue_Node.SetAttribute("action", "SetValue");

                WindowsRegistry_Node.AppendChild(RegValue_Node);
            }

            string[] SubKeyNames = Key.GetSubKeyNames();
            for (int i = 0; i < Key.SubKeyCount; i++)
            {
                RegistryKey SubKey = Key.OpenSubKey(SubKeyNames[i]);
                DumpClassesRootKey(SubKey, TargetXML, WindowsRegistry_Node);
            }
        }

        /// <summary>
        /// Same walk as DumpKey, but with HKEY_CURRENT_USER as the key attribute and the prefix
        /// that is stripped.
        /// </summary>
        private static void DumpCurrentUserKey(RegistryKey Key, XmlDocument TargetXML, XmlElement WindowsRegistry_Node)
        {
            if (Key == null)
                return;

            string strSubKey = Key.Name.Replace("\\HKEY_CURRENT_USER\\", "");

            string[] ValueNames = Key.GetValueNames();
            for (int i = 0; i < Key.ValueCount; i++)
            {
                XmlElement RegValue_Node = TargetXML.CreateElement("RegValue");

                object value = Key.GetValue(ValueNames[i]);
                string type = Key.GetType(ValueNames[i]);

                RegValue_Node.SetAttribute("name", ValueNames[i]);
                RegValue_Node.SetAttribute("key", "HKEY_CURRENT_USER");
                RegValue_Node.SetAttribute("subkey", strSubKey);
                RegValue_Node.SetAttribute("type", type);
                RegValue_Node.SetAttribute("value", value.ToString());
                RegValue_Node.SetAttribute("action", "SetValue");

                WindowsRegistry_Node.AppendChild(RegValue_Node);
            }

            string[] SubKeyNames = Key.GetSubKeyNames();
            for (int i = 0; i < Key.SubKeyCount; i++)
            {
                RegistryKey SubKey = Key.OpenSubKey(SubKeyNames[i]);
                DumpCurrentUserKey(SubKey, TargetXML, WindowsRegistry_Node);
            }
        }

        #endregion
    }
}
