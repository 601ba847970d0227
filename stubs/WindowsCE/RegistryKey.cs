// Stand-in for OpenNETCF.Win32.RegistryKey (a Windows CE registry key). It hands on to the framework's own
// Microsoft.Win32 registry, which Mono keeps in files. The root keys are made by src's own OpenNETCF.Win32.Registry.
// As on CE, access rights are not enforced: every key is opened for writing. The keys a CE image holds from
// its first boot, and that the code opens without checking, are made on first use; so are the image's font folder
// on the system disk (\DiskC, /DiskC under MONO_IOMAP=all) and its second disk (\DiskA, /DiskA).
using System;
using W = Microsoft.Win32;

namespace OpenNETCF.Win32
{
	public class RegistryKey
	{
		private W.RegistryKey m_key;
		private readonly bool m_isRoot;

		static RegistryKey()
		{
			W.Registry.LocalMachine.CreateSubKey("Hardware").Close();
			W.Registry.LocalMachine.CreateSubKey("Ident").Close();
			W.Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\FontLink\SystemLink").Close();
			W.Registry.CurrentUser.CreateSubKey(@"ControlPanel\SIP").Close();
			// The boot launch list (Init\LaunchNN): the image starts the running program.
			if (W.Registry.LocalMachine.OpenSubKey("Init") == null)
				using (W.RegistryKey k = W.Registry.LocalMachine.CreateSubKey("Init"))
					k.SetValue("Launch50", (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(RegistryKey).Assembly).Location);
			System.IO.Directory.CreateDirectory("/DiskC/Fonts");
			System.IO.Directory.CreateDirectory("/DiskA");
			// Each adapter's TCPIP key (as GetAdaptersInfo names it), filled from this machine's own settings.
			foreach (var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
			{
				string path = @"Comm\" + nic.Name + @"\Parms\TCPIP";
				if (nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback || W.Registry.LocalMachine.OpenSubKey(path) != null) continue;
				var ip = nic.GetIPProperties();
				var v4 = System.Linq.Enumerable.FirstOrDefault(ip.UnicastAddresses, a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
				var gw = System.Linq.Enumerable.FirstOrDefault(ip.GatewayAddresses, a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
				using (W.RegistryKey k = W.Registry.LocalMachine.CreateSubKey(path))
				{
					k.SetValue("EnableDHCP", 0);
					k.SetValue("IPAddress", new[] { v4 != null ? v4.Address.ToString() : "0.0.0.0" });
					k.SetValue("SubnetMask", new[] { v4 != null && v4.IPv4Mask != null ? v4.IPv4Mask.ToString() : "0.0.0.0" });
					if (gw != null) k.SetValue("DefaultGateway", new[] { gw.Address.ToString() });
				}
			}
		}

		public RegistryKey(uint handle, string name, bool writable, bool isRoot)
			: this(W.RegistryKey.OpenBaseKey((W.RegistryHive)unchecked((int)handle), W.RegistryView.Default), name, isRoot)
		{
		}

		private RegistryKey(W.RegistryKey key, string name, bool isRoot)
		{
			m_key = key;
			Name = name;
			m_isRoot = isRoot;
		}

		public string Name { get; }

		public int ValueCount { get { return Key.ValueCount; } }

		public int SubKeyCount { get { return Key.SubKeyCount; } }

		private W.RegistryKey Key
		{
			get
			{
				if (m_key == null) throw new ObjectDisposedException(Name, "The registry key is closed.");
				return m_key;
			}
		}

		private static string Sub(string name)
		{
			if (name == null) throw new ArgumentNullException("name");
			return name.Trim('\\');
		}

		private RegistryKey Wrap(W.RegistryKey key, string name)
		{
			return key == null ? null : new RegistryKey(key, Name + "\\" + Sub(name), false);
		}

		public RegistryKey OpenSubKey(string name) { return OpenSubKey(name, false); }

		public RegistryKey OpenSubKey(string name, bool writable) { return Wrap(Key.OpenSubKey(Sub(name), true), name); }

		public RegistryKey CreateSubKey(string name) { return Wrap(Key.CreateSubKey(Sub(name)), name); }

		public void DeleteSubKey(string name, bool throwOnMissingSubKey) { Key.DeleteSubKey(Sub(name), throwOnMissingSubKey); }

		public object GetValue(string name) { return Key.GetValue(name); }

		public void SetValue(string name, object value) { Key.SetValue(name, value); }

		public void DeleteValue(string name) { Key.DeleteValue(name); }

		public string[] GetValueNames() { return Key.GetValueNames(); }

		public string[] GetSubKeyNames() { return Key.GetSubKeyNames(); }

		/// <summary>The registry type of a value as its Win32 name (REG_SZ, REG_DWORD ...); "" if the value is missing.</summary>
		public string GetType(string name)
		{
			if (Key.GetValue(name) == null) return "";
			switch (Key.GetValueKind(name))
			{
				case W.RegistryValueKind.String: return "REG_SZ";
				case W.RegistryValueKind.ExpandString: return "REG_EXPAND_SZ";
				case W.RegistryValueKind.Binary: return "REG_BINARY";
				case W.RegistryValueKind.DWord: return "REG_DWORD";
				case W.RegistryValueKind.MultiString: return "REG_MULTI_SZ";
				case W.RegistryValueKind.QWord: return "REG_QWORD";
				default: return "REG_NONE";
			}
		}

		public void Flush() { Key.Flush(); }

		/// <summary>Closes the key; the root keys stay open, as they are shared.</summary>
		public void Close()
		{
			if (m_isRoot || m_key == null) return;
			m_key.Close();
			m_key = null;
		}
	}
}
