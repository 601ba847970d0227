
/*
 * Helpers that enlarge the memory share of the RAM disk and that copy font files into the system
 * font folder. The font helper then registers each font and announces the change to all top-level
 * windows.
 */
namespace Calleno.MMICommon.Tools
{
    class CEResAPI
    {
        public static void AddRamDiskSpace(int MoreSpace)
        {
            int TotalSpace = 0;
            int RestSpace = 0;
            int vTotalPage = 0;
            int vPageSize = 0;

            WinApi.GetSystemMemoryDivision(ref RestSpace, ref vTotalPage, ref vPageSize);
            // RestSpace counts pages, so it is turned into bytes before MoreSpace bytes are added,
            // then set back as whole pages. For example, 100 pages of 4096 bytes plus 10000 bytes
            // gives 419600 bytes, which is set as 102 pages with the remainder dropped.
            TotalSpace = RestSpace * vPageSize;
            TotalSpace += MoreSpace;
            if (TotalSpace < 0)
                TotalSpace = 0;

            // Any exception here, including one from division by a zero page size, is swallowed
            // and the method returns normally.
            try
            {
                WinApi.SetSystemMemoryDivision(TotalSpace / vPageSize);
            }
            catch
            {
            }
        }

        public static void LoadFontFiles(string FilePath)
        {
            if (System.IO.Directory.Exists(FilePath))
            {
                if (Str.Equ(FilePath, MMIConfig.SysFontPath)) return;

                string[] Filters;
                string FileFilter = MMIConfig.FontFilesFilter;

                // The filter is a semicolon-separated list of patterns, such as *.ttf;*.ttc, and
                // each pattern is searched separately.
                Filters = FileFilter.Split(';');
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(FilePath);
                for (int i = 0; i < Filters.Length; i++)
                {
                    string filter = Filters[i];
                    System.IO.FileInfo[] fis = di.GetFiles(filter);
                    foreach (System.IO.FileInfo fi in fis)
                    {
                        if (!System.IO.File.Exists(MMIConfig.SysFontPath + "\\" + fi.Name))
                        {
                            try
                            {
                                AddRamDiskSpace((int)fi.Length);
                                System.IO.File.Copy(FilePath + "\\" + fi.Name, MMIConfig.SysFontPath + "\\" + fi.Name);
                            }
                            catch
                            {
                            }
                        }

                        // Registration and the broadcast happen for every matching file, including
                        // ones already present and ones whose copy failed. One WM_FONTCHANGE is
                        // broadcast per file.
                        WinApi.AddFontResource(MMIConfig.SysFontPath + "\\" + fi.Name);
                        WinApi.SendMessage(new System.IntPtr(WinApi.HWND_BROADCAST), WinApi.WM_FONTCHANGE, new System.IntPtr(0), new System.IntPtr(0));
                    }
                }
            }
        }
    }
}
