// Stand-in for the maker's bridge API: Calleno.OpenCNC.BridgeAPI.CBridgeAPI (file listing and program start on the
// controller, here this machine) and Calleno.OpenCNC.BridgeAPIStruct (variant values, parameter group IDs).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Calleno.OpenCNC
{
    public static class BridgeAPIStruct
    {
        public struct TOcVariant { public EOcVariantType nValType; public int nIntVal; }
        public enum EChParamGroupID { EPT_AXIS_VEL_GLITCH_GROUP }
    }
}

namespace Calleno.OpenCNC.BridgeAPI
{
    public static class CBridgeAPI
    {
        /// <summary>Every file under the folder (recursively), joined by ';'; false if the folder does not exist.</summary>
        public static bool TCPGetAllFileList(string szDir, ref string szFileList)
        {
            string dir = szDir.Replace('\\', Path.DirectorySeparatorChar);
            if (!Directory.Exists(dir)) return false;
            szFileList = string.Join(";", Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Select(f => szDir.TrimEnd('\\') + "\\" + f.Substring(dir.TrimEnd(Path.DirectorySeparatorChar).Length + 1).Replace(Path.DirectorySeparatorChar, '\\')));
            return true;
        }

        /// <summary>Starts a program; false if it does not exist or cannot start.</summary>
        public static bool ProgExecute(IntPtr hWnd, string szProgram, string szArgs)
        {
            string exe = szProgram.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(exe)) return false;
            try { Process.Start(exe, szArgs); return true; } catch { return false; }
        }
    }
}
