// Stand-in for Microsoft.WindowsCE.Forms.InputPanel / InputMethod (the soft input panel of Windows CE).
// As on CE, the input methods are the COM classes registered under HKEY_CLASSES_ROOT\CLSID\{clsid} with an
// IsSIPInputMethod subkey (default value = name); the current one is HKEY_CURRENT_USER\ControlPanel\Sip "DefaultIM".
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Microsoft.WindowsCE.Forms
{
	public class InputMethod
	{
		internal readonly string Clsid;
		internal InputMethod(string clsid, string name) { Clsid = clsid; Name = name; }
		public string Name { get; }
	}

	public class InputPanel : IDisposable
	{
		// The input methods the controller's CE image registers: the standard keyboard, the maker's SIP and its large keyboard.
		static InputPanel()
		{
			foreach (string name in new[] { "Microsoft", "Calleno", "LargeKB" })
				using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(@"CLSID\{" + new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(name))) + "}"))
				{
					k.SetValue("", name);
					k.CreateSubKey("IsSIPInputMethod").Close();
				}
		}

		public IList<InputMethod> InputMethods
		{
			get
			{
				List<InputMethod> list = new List<InputMethod>();
				using (RegistryKey clsids = Registry.ClassesRoot.OpenSubKey("CLSID"))
				{
					if (clsids == null) return list;
					foreach (string clsid in clsids.GetSubKeyNames())
						using (RegistryKey k = clsids.OpenSubKey(clsid))
							if (k != null && k.OpenSubKey("IsSIPInputMethod") != null)
								list.Add(new InputMethod(clsid, Convert.ToString(k.GetValue(""))));
				}
				return list;
			}
		}

		public InputMethod CurrentInputMethod
		{
			get
			{
				using (RegistryKey sip = Registry.CurrentUser.OpenSubKey(@"ControlPanel\Sip"))
				{
					string clsid = sip == null ? null : sip.GetValue("DefaultIM") as string;
					foreach (InputMethod im in InputMethods)
						if (string.Equals(im.Clsid, clsid, StringComparison.OrdinalIgnoreCase)) return im;
				}
				return null;
			}
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				using (RegistryKey sip = Registry.CurrentUser.CreateSubKey(@"ControlPanel\Sip"))
					sip.SetValue("DefaultIM", value.Clsid);
			}
		}

		public void Dispose() { }
	}
}
