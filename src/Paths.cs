/*
 * Builds the controller's folder paths in one place. On first use Res reads the shared resource
 * root from Cnc and fills the Std, Prd and Maker search lists. RePath then resolves a resource
 * name by trying the Maker, Prd and Std roots in that order, each falling back from the exact name
 * to a .mas file of the same base name. Dir and CncDir derive NC, user and system folders from
 * values looked up from Cnc when each class is first used. They cache most results on first read
 * and join parts with literal backslashes and unresolved ".." segments.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 路徑集中管理
    /// </summary>
    public class Paths
    {
        /// <summary>
        /// Holds no state; every member lives in the static nested classes.
        /// </summary>
        public Paths()
        {
        }

        /// <summary>
        /// 資源檔搜尋路徑列表
        /// </summary>
        public class Res
        {
            /// <summary>
            /// This static initializer runs the constructor once, the first time Res is used, and
            /// that run is what sets RootDir and fills every search list.
            /// </summary>
            static Res m_Platform = new Res();
            /// <summary>
            /// Absolute resource root, or the empty string when the "Shared" lookup is null or
            /// empty; with an empty root the subfolders become rooted paths such as "\StdMMIRes".
            /// </summary>
            public static string RootDir;
            /// <summary>
            /// All search roots in priority order: the Maker root first, then the Prd roots, then
            /// the Std roots.
            /// </summary>
            public static List<string> ListRes;
            public Res()
            {
                Res.RootDir = string.Empty;
                string szResRootDir = Cnc.LookupMMIDirs("Shared");
                // GetFullPath resolves a relative setting against the process's current directory.
                if (szResRootDir != null && szResRootDir.Length != 0)
                    Res.RootDir = Path.GetFullPath(szResRootDir);

                // Order matters: RootDir is already set, and the three constructors build their
                // paths from it; ListRes is read from their lists only after all three have run.
                new Std();
                new Prd();
                new Maker();

                ListRes = GetAllResList();
            }
            /// <summary>
            /// Returns the first existing match in Maker, then Prd, then Std; when none exists the
            /// name comes back unchanged, so the result alone does not prove the file exists.
            /// </summary>
            public static string RePath(string szFilename)
            {
                string szFile = string.Empty;
                //search all Maker mas/mat file
                szFile = Maker.RePath(szFilename);
                // Each helper returns its input unchanged on a miss, so this File.Exists then
                // tests the original name against the working directory, and a file found there
                // also ends the search.
                if (File.Exists(szFile))
                    return szFile;

                //search all prd mas/mat file
                szFile = Prd.RePath(szFilename);
                if (File.Exists(szFile))
                    return szFile;

                //search all Std mas/mat file
                szFile = Std.RePath(szFilename);
                if (File.Exists(szFile))
                    return szFile;

                return szFilename;
            }
            static private List<string> GetAllResList()
            {
                List<string> szRootList = new List<string>();
                // Only Maker.Root is listed; its Common, CHT and CHS subfolders are not separate
                // entries.
                szRootList.Add(Maker.Root);
                szRootList.AddRange(Prd.Roots);
                szRootList.AddRange(Std.Roots);
                return szRootList;
            }

            /// <summary>
            /// 標準資源檔搜尋路徑列表
            /// </summary>
            public class Std
            {
                /// <summary>
                /// Static initializer, evaluated when Std is first touched, reading Res.RootDir at
                /// that moment; unlike Maker's fields it is not recomputed in the constructor.
                /// </summary>
                static string m_szRoot = Res.RootDir + @"\StdMMIRes";
                public static string Root
                {
                    get { return m_szRoot; }
                }
                /// <summary>
                /// Existing standard folders, deepest first, as built by GetMMIResList.
                /// </summary>
                public static List<string> Roots;
                public Std()
                {
                    Roots = GetMMIResList();
                }
                public static string GetBasicRoot()
                {
                    // The last entry is the shallowest existing folder, e.g. RootDir\A for the
                    // tokens "A B"; an empty Roots list makes the index -1 and the list throws
                    // ArgumentOutOfRangeException.
                    int count = Roots.Count;
                    return Roots[count - 1];
                }
                public static string RePath(string szFilename)
                {
                    // Exact names are tried in every root before any .mas fallback, so an exact
                    // match in a later root beats a .mas file in an earlier one.
                    for (int i = 0; i < Roots.Count; i++)
                        if (File.Exists(Roots[i] + @"\" + szFilename))
                            return Roots[i] + @"\" + szFilename;

                    // The fallback keeps the folder and base name but swaps the extension:
                    // "Screen\Main.mat" becomes Roots[i] + "\Screen\Main.mas".
                    for (int i = 0; i < Roots.Count; i++)
                        if (File.Exists(Roots[i] + @"\" + Path.GetDirectoryName(szFilename) + @"\" + Path.GetFileNameWithoutExtension(szFilename) + @".mas"))
                            return Roots[i] + @"\" + Path.GetDirectoryName(szFilename) + @"\" + Path.GetFileNameWithoutExtension(szFilename) + @".mas";

                    return szFilename;
                }

                /// <summary>
                /// Get GUI language dir. list
                /// </summary>
                public static List<string> GetLanguageDirs()
                {
                    List<string> szList = new List<string>();
                    // GetDirectories throws DirectoryNotFoundException when the root folder does
                    // not exist, so this needs Std's root to be present.
                    DirectoryInfo di = new DirectoryInfo(m_szRoot);
                    DirectoryInfo[] dis = di.GetDirectories();
                    foreach (DirectoryInfo _di in dis)
                    {
                        // Only subfolders that hold a String folder count as language folders; the
                        // rest are skipped.
                        if (Directory.Exists(_di.FullName + @"\String"))
                            szList.Add(_di.FullName.Replace(Path.DirectorySeparatorChar, '\\'));   // '\' between names, as on the device: callers cut at it
                    }
                    return szList;
                }

                private List<string> GetMMIResList()
                {
                    List<string> szResList = new List<string>();
                    // The setting is a space-separated list of folder names; a null result would
                    // make Split throw NullReferenceException.
                    string szRoots = Cnc.LookupMMIDirs("StdMMIResource");
                    string[] szMMIRes = szRoots.Split(new[] { ' ' });
                    // Each token is prefixed with the one before it, so "A B C" becomes "A", "A\B"
                    // and "A\B\C".
                    for (int i = 1; i < szMMIRes.Length; i++)
                    {
                        szMMIRes[i] = szMMIRes[i - 1] + @"\" + szMMIRes[i];
                    }
                    // Walks from the deepest path back to the first and keeps only folders that
                    // exist under RootDir, so the list runs RootDir\A\B\C, RootDir\A\B, RootDir\A
                    // and the deepest folder is searched first.
                    for (int j = szMMIRes.Length; j > 0; j--)
                    {
                        if (Directory.Exists(Path.Combine(Paths.Res.RootDir, szMMIRes[j - 1])))
                            szResList.Add(Path.Combine(Paths.Res.RootDir, szMMIRes[j - 1]));
                    }
                    return szResList;
                }

            }
            /// <summary>
            /// 專案資源檔搜尋路徑
            /// </summary>
            public class Maker
            {
                /// <summary>
                /// These initial values use Res.RootDir as it is when Maker is first touched; the
                /// constructor reassigns all four from the RootDir the Res constructor set.
                /// </summary>
                public static string Root = Res.RootDir + @"\OCRes";
                public static string Common = Root + @"\Common";
                public static string CHT = Root + @"\CHT";
                public static string CHS = Root + @"\CHS";

                public Maker()
                {
                    Root = Res.RootDir + @"\OCRes";
                    Common = Root + @"\Common";
                    CHT = Root + @"\CHT";
                    CHS = Root + @"\CHS";
                }
                /// <summary>
                /// Only one root is tried: the exact name first, then the .mas name in the same
                /// folder.
                /// </summary>
                public static string RePath(string szFilename)
                {
                    if (File.Exists(Root + @"\" + szFilename))
                        return Root + @"\" + szFilename;

                    if (File.Exists(Root + @"\" + Path.GetDirectoryName(szFilename) + @"\" + Path.GetFileNameWithoutExtension(szFilename) + @".mas"))
                        return Root + @"\" + Path.GetDirectoryName(szFilename) + @"\" + Path.GetFileNameWithoutExtension(szFilename) + @".mas";

                    return szFilename;
                }

                /// <summary>
                /// Get GUI language dir. list
                /// </summary>
                public static List<string> GetLanguageDirs()
                {
                    List<string> szList = new List<string>();
                    // GetDirectories throws DirectoryNotFoundException when Root is missing.
                    DirectoryInfo di = new DirectoryInfo(Root);
                    DirectoryInfo[] dis = di.GetDirectories();
                    foreach (DirectoryInfo _di in dis)
                    {
                        if (Directory.Exists(_di.FullName + @"\String"))
                            szList.Add(_di.FullName.Replace(Path.DirectorySeparatorChar, '\\'));   // '\' between names, as on the device: callers cut at it
                    }
                    return szList;
                }
            }
            /// <summary>
            /// 配置獨立製造商專案資料夾
            /// </summary>
            public class Prd
            {
                /// <summary>
                /// Set only by the Prd constructor; it stays null until Res has run that
                /// constructor.
                /// </summary>
                public static string PrdDir;
                public static List<string> Roots;
                public Prd()
                {
                    PrdDir = Res.RootDir + @"\PrdMMIRes";
                    // PrdDir must be assigned before this call because GetMMIResList reads it.
                    Roots = GetMMIResList();
                }

                public static string RePath(string szFilename)
                {
                    // Same two-pass search as Std.RePath; with an empty Roots list both loops are
                    // skipped and the name is returned unchanged.
                    for (int i = 0; i < Roots.Count; i++)
                        if (File.Exists(Roots[i] + @"\" + szFilename))
                            return Roots[i] + @"\" + szFilename;

                    for (int i = 0; i < Roots.Count; i++)
                        if (File.Exists(Roots[i] + @"\" + Path.GetDirectoryName(szFilename) + @"\" + Path.GetFileNameWithoutExtension(szFilename) + @".mas"))
                            return Roots[i] + @"\" + Path.GetDirectoryName(szFilename) + @"\" + Path.GetFileNameWithoutExtension(szFilename) + @".mas";

                    return szFilename;
                }

                private List<string> GetMMIResList()
                {
                    List<string> szResList = new List<string>();
                    // A missing PrdMMIRes folder just leaves the list empty instead of throwing.
                    if (Directory.Exists(PrdDir))
                    {
                        DirectoryInfo di = new DirectoryInfo(PrdDir);
                        DirectoryInfo[] dis = di.GetDirectories();
                        // Subfolders are added in the reverse of the order GetDirectories returned
                        // them, and that order decides which folder RePath tries first.
                        for (int j = dis.Length; j > 0; j--)
                        {
                            szResList.Add(dis[j - 1].FullName);
                        }
                    }
                    return szResList;
                }
            }
        }

        /// <summary>
        /// Directorys for old NCHD3Etern 窗格界面
        /// </summary>
        public class Dir
        {
            /// <summary>
            /// Backing fields for the lazily built paths; null means not yet computed, and once set
            /// they are never refreshed.
            /// </summary>
            private static string m_GNC = null;
            private static string m_User = null;
            private static string m_UserTmp = null;
            private static string m_UserTmpDraft = null;
            private static string m_UserTmpAB = null;
            private static string m_UserDisk = null;
            private static string m_PtrScr = null;
            private static string m_Macro = null;
            private static string m_Ladder = null;
            private static string m_Param = null;
            private static string m_SysRes = null;
            /// <summary>
            /// Looked up once, when Dir is first used; a later change in the Cnc settings is not
            /// seen by this class.
            /// </summary>
            private static readonly string m_RegDir = Cnc.LookupDirs("RegDir");
            private static readonly string m_NcFiles = Cnc.LookupDirs("NcFiles");
            private static readonly string m_System = Cnc.LookupDirs("System");
            public static string GNC
            {
                get
                {
                    // The first read builds and stores the path; every later read returns the
                    // stored string.
                    if (m_GNC != null)
                        return m_GNC;

                    // The ".." stays in the string: an NcFiles of C:\CNC\NcFiles gives
                    // C:\CNC\NcFiles\..\GNcFiles, which the file system resolves to
                    // C:\CNC\GNcFiles; a null m_NcFiles concatenates as empty, giving
                    // \..\GNcFiles.
                    m_GNC = m_NcFiles + @"\..\GNcFiles";
                    return m_GNC;
                }
            }
            public static string User
            {
                get
                {
                    if (m_User != null)
                        return m_User;

                    // RegDir wins when present; only a null lookup falls back to a User folder
                    // beside NcFiles, while an empty string is still used as it is.
                    if (m_RegDir != null)
                        m_User = m_RegDir;
                    else
                        m_User = m_NcFiles + @"\..\User";
                    return m_User;
                }
            }
            public static string UserTmp
            {
                get
                {
                    if (m_UserTmp != null)
                        return m_UserTmp;

                    // Built from the User property, so it follows the same RegDir-or-fallback
                    // choice and is fixed once User is.
                    m_UserTmp = User + @"\Tmp";
                    return m_UserTmp;
                }
            }
            public static string UserTmpDraft
            {
                get
                {
                    if (m_UserTmpDraft != null)
                        return m_UserTmpDraft;

                    m_UserTmpDraft = User + @"\TmpDraft";
                    return m_UserTmpDraft;
                }
            }
            public static string UserTmpAB
            {
                get
                {
                    if (m_UserTmpAB != null)
                        return m_UserTmpAB;

                    m_UserTmpAB = User + @"\Tmp_AB";
                    return m_UserTmpAB;
                }
            }
            public static string UserDisk
            {
                get
                {
                    if (m_UserDisk != null)
                        return m_UserDisk;

                    // Two levels above NcFiles, e.g. C:\CNC\NcFiles\..\.. resolves to C:\.
                    m_UserDisk = m_NcFiles + @"\..\..";
                    return m_UserDisk;
                }
            }
            public static string PtrScr
            {
                get
                {
                    if (m_PtrScr != null)
                        return m_PtrScr;

                    m_PtrScr = User + @"\PtrScr";
                    return m_PtrScr;
                }

            }
            public static string Macro
            {
                get
                {
                    if (m_Macro != null)
                        return m_Macro;

                    // The Macro, Ladder, Data and Res folders all sit directly under the system
                    // folder.
                    m_Macro = m_System + @"\Macro";
                    return m_Macro;
                }
            }
            public static string Ladder
            {
                get
                {
                    if (m_Ladder != null)
                        return m_Ladder;

                    m_Ladder = m_System + @"\Ladder";
                    return m_Ladder;
                }
            }
            public static string Param
            {
                get
                {
                    if (m_Param != null)
                        return m_Param;

                    m_Param = m_System + @"\Data";
                    return m_Param;
                }
            }
            public static string Sys
            {
                get
                {
                    // Not cached: returns the looked-up system folder as it is, null included.
                    return m_System;
                }
            }

            /// <summary>
            /// OCRes folder on the controller
            /// </summary>
            public static string CncOCRes
            {
                get
                {
                    // Built from CncDir.Sys rather than this class's own system folder, one level
                    // above it, and recomputed on every read.
                    return CncDir.Sys + @"\..\OCRes";
                }
            }

            public static string SysRes
            {
                get
                {
                    if (m_SysRes != null)
                        return m_SysRes;

                    m_SysRes = m_System + @"\Res";
                    return m_SysRes;
                }
            }
        }

        /// <summary>
        /// Directorys New for NCE 蓝色界面
        /// </summary>
        public class CncDir
        {
            private static string m_GNC = null;
            private static string m_User = null;
            private static string m_UserTmp = null;
            private static string m_UserDisk = null;
            private static string m_PtrScr = null;
            private static string m_Macro = null;
            private static string m_Ladder = null;
            private static string m_Param = null;
            private static string m_SysRes = null;
            private static string m_szSysData = null;
            /// <summary>
            /// Same lookups as Dir but through Cnc.LookupCncDirs, each evaluated once when CncDir
            /// is first used.
            /// </summary>
            private static readonly string m_RegDir = Cnc.LookupCncDirs("RegDir");
            private static readonly string m_NcFiles = Cnc.LookupCncDirs("NcFiles");
            private static readonly string m_System = Cnc.LookupCncDirs("System");
            public static string NC
            {
                get
                {
                    // Returned uncached and unmodified; the sub-folder properties below fall back
                    // to it.
                    return m_NcFiles;
                }
            }
            public static string CurEditNC
            {
                get
                {
                    // A sub-folder name equal to CustomApi.CallenoVacant means no sub-folder, so
                    // the NC root itself is returned.
                    if (Cnc.NcSubDirEditName == CustomApi.CallenoVacant)
                        return m_NcFiles;

                    try
                    {
                        // Path.Combine returns the second part alone when it is rooted, so an
                        // absolute name replaces m_NcFiles; a null name raises
                        // ArgumentNullException, which derives from ArgumentException and is
                        // caught below.
                        return Path.Combine(m_NcFiles, Cnc.NcSubDirEditName);
                    }
                    catch (ArgumentException)
                    {
                        // An empty string, not null, marks a name that could not be combined.
                        return string.Empty;
                    }
                }
            }

            public static string CurMainProgNC
            {
                get
                {
                    // Same rule as CurEditNC, applied to the sub-folder name of the main program.
                    if (Cnc.NcSubDirProgName == CustomApi.CallenoVacant)
                        return m_NcFiles;

                    try
                    {
                        return Path.Combine(m_NcFiles, Cnc.NcSubDirProgName);
                    }
                    catch (ArgumentException)
                    {
                        return string.Empty;
                    }
                }
            }

            public static string PollingCurMainProgNC
            {
                get
                {
                    // Read fresh from the polled registry variable on every get instead of from
                    // Cnc.NcSubDirProgName, then handled the same way.
                    string NC_FILENAME = Cnc.RegistryVar.PollingString(4770);

                    if (NC_FILENAME == CustomApi.CallenoVacant)
                        return m_NcFiles;

                    try
                    {
                        return Path.Combine(m_NcFiles, NC_FILENAME);
                    }
                    catch (ArgumentException)
                    {
                        return string.Empty;
                    }
                }
            }

            public static string GNC
            {
                get
                {
                    if (m_GNC != null)
                        return m_GNC;

                    m_GNC = m_NcFiles + @"\..\GNcFiles";
                    return m_GNC;
                }
            }
            public static string User
            {
                get
                {
                    if (m_User != null)
                        return m_User;

                    // Same RegDir-first choice as Dir.User, with the fallback built from the
                    // CncDir NC folder.
                    if (m_RegDir != null)
                        m_User = m_RegDir;
                    else
                        m_User = m_NcFiles + @"\..\User";
                    return m_User;
                }
            }
            public static string UserTmp
            {
                get
                {
                    if (m_UserTmp != null)
                        return m_UserTmp;

                    m_UserTmp = User + @"\Tmp";
                    return m_UserTmp;
                }
            }
            public static string UserDisk
            {
                get
                {
                    if (m_UserDisk != null)
                        return m_UserDisk;

                    // Two levels above NcFiles, left unresolved in the string.
                    m_UserDisk = m_NcFiles + @"\..\..";
                    return m_UserDisk;
                }
            }
            public static string PtrScr
            {
                get
                {
                    if (m_PtrScr != null)
                        return m_PtrScr;

                    m_PtrScr = User + @"\PtrScr";
                    return m_PtrScr;
                }

            }
            public static string Macro
            {
                get
                {
                    if (m_Macro != null)
                        return m_Macro;

                    m_Macro = m_System + @"\Macro";
                    return m_Macro;
                }
            }
            public static string Ladder
            {
                get
                {
                    if (m_Ladder != null)
                        return m_Ladder;

                    m_Ladder = m_System + @"\Ladder";
                    return m_Ladder;
                }
            }
            public static string Param
            {
                get
                {
                    if (m_Param != null)
                        return m_Param;

                    m_Param = m_System + @"\Data";
                    return m_Param;
                }
            }
            public static string Sys
            {
                get
                {
                    return m_System;
                }
            }

            public static string SysRes
            {
                get
                {
                    if (m_SysRes != null)
                        return m_SysRes;

                    m_SysRes = m_System + @"\Res";
                    return m_SysRes;
                }
            }

            public static string SysData
            {
                get
                {
                    if (m_szSysData != null)
                        return m_szSysData;

                    // Two levels above RegDir, with no fallback to NcFiles as User has; a null
                    // m_RegDir yields \..\..\SysData.
                    m_szSysData = m_RegDir + @"\..\..\SysData";
                    return m_szSysData;
                }
            }
        }
    }
}
