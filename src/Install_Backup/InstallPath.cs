using System;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;

namespace Calleno.MMICommon.Install_Backup
{
    /// <summary>
    /// 安裝封包所在的磁碟, 字串值為控制器上的目錄
    /// </summary>
    public enum E_INSTALL_PATH
    {
        [Description(@"\DiskC\")]
        DISK_C
    }

    public static class EnumHelper
    {
        /// <summary>
        /// 取得列舉值的 Description 字串, 沒有時為列舉名稱
        /// </summary>
        public static string GetStringValue(Enum value)
        {
            object[] attrs = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return (attrs.Length > 0) ? ((DescriptionAttribute)attrs[0]).Description : value.ToString();
        }
    }

    /// <summary>
    /// 還原動作用到的項目在勾選表 (EBackupItem 順序) 中的位置
    /// </summary>
    enum Install_BackupItem
    {
        OcResData = (int)BackupRestore.EBackupItem.OCRes,
        NCFile = (int)BackupRestore.EBackupItem.DriverParameter,
        Restore = (int)BackupRestore.EBackupItem.SysData
    }

    /// <summary>
    /// SB.Type 的狀態名稱
    /// </summary>
    static class EM_TYPE
    {
        public const SB.SBType EM_Restoring = SB.SBType.SB_Install;
    }
}

namespace Calleno.MMICommon.Tools
{
    public delegate DiskEnum.CopyFileCallbackAction CopyFileCallback(FileInfo src, FileInfo dst, long nFileSize, long nBytesTransferred);

    /// <summary>
    /// CE 6 以上的開機啟動表 (HKLM\Init 的 LaunchNN): 最後一個啟動項改為先由 OpenInstaller 安裝封包, 再帶原本的程式
    /// </summary>
    public static class CEInit
    {
        const string INSTALLER = @"\DiskC\Shared\dotnet\OpenInstaller.exe";

        public static bool ReplaceInstallPackage(string szPackage)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Init", true))
                {
                    if (key == null) return false;
                    string szLast = null;
                    int nLast = -1, n;
                    foreach (string szName in key.GetValueNames())
                    {
                        if (szName.StartsWith("Launch") && int.TryParse(szName.Substring(6), out n) && n > nLast)
                        {
                            nLast = n;
                            szLast = szName;
                        }
                    }
                    if (szLast == null) return false;
                    string szCmd = key.GetValue(szLast).ToString();
                    // 已指向安裝程式時, 去掉安裝程式與舊封包, 只留原本的程式
                    if (szCmd.StartsWith(INSTALLER, StringComparison.OrdinalIgnoreCase))
                    {
                        int nQuote = szCmd.IndexOf('"', szCmd.IndexOf('"') + 1);
                        szCmd = szCmd.Substring(nQuote + 1).Trim();
                    }
                    key.SetValue(szLast, INSTALLER + " \"" + szPackage + "\" " + szCmd);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
