/*
 * Reads an install package archive and checks whether it suits the running controller. The
 * constructor records the path and calls UpdatePackageInfo, which runs a CRC check and extracts
 * the configuration XML to fill m_pkgInfo from its Install element. The ReadAndCheck methods
 * compare those attributes with the machine and return Err codes. UnzipOpenInstaller and
 * RunExtChecker extract further entries from the same archive, but only after the CRC check has
 * passed. Exceptions during loading are swallowed, so the fields may stay null, and most checks
 * then pass.
 */
using System.Xml;
using System.Text.RegularExpressions;

using Calleno.MMICommon.Tools;
using File = Calleno.MMICommon.Tools.Disk.File;

using static Calleno.OpenCNC.Cnc;

namespace Calleno.MMICommon.Install_Backup
{
    public class Package
    {
        /// <summary>
        /// All_Correct is an alias of Success, so both compare equal as 0.
        /// </summary>
        public enum Err { Success = 0, IncorrectCPU = 1, IncorrectProduct = 2, IncorrectWindowsVER = 3, IncorrectMachineModel = 4, IncorrectDriverType = 5, All_Correct = Success }

        /// <summary>
        /// Each field holds the raw string of one Install attribute, or null when that attribute is
        /// absent or the XML was never read.
        /// </summary>
        public struct pkgInfo
        {
            public string szName;
            public string szCPU;
            public string szVersion;
            public string szPlatform;
            public string szModel;
            public string szFront;
        }
       
        const string m_szOIexe = @"DiskC\Shared\Dotnet\OpenInstaller.exe";
        /// <summary>
        /// The installer is extracted under this name first and only then renamed over the
        /// executable.
        /// </summary>
        const string m_szOInew = @"DiskC\Shared\Dotnet\OpenInstaller.new";
        const string m_szOIxml = @"OpenInstallerConfigurationFile.xml";

        private pkgInfo m_pkgInfo;
        /// <summary>
        /// Set only by the CRC check; both extraction methods refuse to run while it is false.
        /// </summary>
        private bool m_bCRCReady;
        private string m_szPkgFile = "";
        private Checker m_checker = new Checker();

        // Get ==============================
        public string szPkgFullPath { get { return m_szPkgFile; } }

        public string SysName
        {
            get { return (m_pkgInfo.szName != null) ? m_pkgInfo.szName :""; }
        }

        public string Version
        {
            get { return (m_pkgInfo.szVersion != null) ? m_pkgInfo.szVersion : ""; }
        } 
        
        public bool isCRCReady { get { return m_bCRCReady; } }
        public bool isFront { get { return ((m_pkgInfo.szFront != null) && (m_pkgInfo.szFront.Equals("true"))); } }
        
        // Public method =============================
        public Package(string szPkgFile)
        {
            // For a missing file the path stays "", the CRC flag stays false and every pkgInfo
            // field stays null.
            if (!System.IO.File.Exists(szPkgFile)) return;
            m_szPkgFile = szPkgFile;
            try
            {
                // Any exception from the CRC check, extraction or XML parsing is dropped, leaving
                // whatever state had been set before it.
                UpdatePackageInfo();
            }
            catch(System.Exception)
            {
            }
        }

        // Get xml info : Machine Driver
        public Err ReadAndCheckDriverType(int nDriverTypeCode)
        {
            // A package with no name fails here, whereas ReadAndCheckInfo lets such a package
            // pass.
            if (m_pkgInfo.szName == null)                                                return Err.IncorrectDriverType;

            // Code 0 requires "Single_Drive" in the name and code 1 requires "4in1_Drive",
            // case-insensitively; any other code always fails. Example: name "X 4in1_Drive" with
            // code 1 gives Success.
            if (nDriverTypeCode == 0)
            {
                if (m_pkgInfo.szName.IndexOf("Single_Drive", System.StringComparison.CurrentCultureIgnoreCase) < 0)            return Err.IncorrectDriverType;
            }
            else if (nDriverTypeCode == 1)
            {
                if (m_pkgInfo.szName.IndexOf("4in1_Drive", System.StringComparison.CurrentCultureIgnoreCase) < 0)            return Err.IncorrectDriverType;
            }
            else
            {
                return Err.IncorrectDriverType;
            }

            return Err.Success;
        }
        // Get xml info : CPU, Machine type
        public Err ReadAndCheckInfo(bool bCheckLocal)
        {
            // Only packages whose name contains "CALLENO CNC" are checked; every other package
            // returns Success at once.
            if (m_pkgInfo.szName != null && m_pkgInfo.szName.IndexOf("CALLENO CNC", System.StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                // Check Local check items
                if (bCheckLocal)
                {
                    // On HHB machines only the version attribute is tested, and the CPU, OS, type
                    // and model checks are skipped.
                    if (Machine.isHHB) // Handwheel Fixed Check type
                    {
                        if (!CheckHHBType()) return Err.IncorrectProduct;
                        return Err.Success;
                    }

                    // CPU check
                    if (!CheckCPU())                      return Err.IncorrectCPU;
                    // Windows check
                    if (!CheckCEVersion())                return Err.IncorrectWindowsVER;
                }
                 
                // Check machine type
                if (!CheckMachineType(bCheckLocal))       return Err.IncorrectProduct;
                // Check machine model
                if (!CheckMachineModel(bCheckLocal))      return Err.IncorrectMachineModel;
            }
            return Err.Success;
        }

        // Get xml info : CPU
        public Err ReadAndCheckCPU()
        {
            if (m_pkgInfo.szName != null && m_pkgInfo.szName.IndexOf("CALLENO CNC", System.StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                // CPU check
                if (!CheckCPU()) return Err.IncorrectCPU;
            }

            return Err.Success;
        }

        // Update OpenInstaller
        public bool UnzipOpenInstaller()
        {
            if (!m_bCRCReady) return false;
            // A nonzero status counts as failure, and the absolute \DiskC path is tried next.
            ZipFunc.EStatus rt = ZipFunc.UnzipOneFile(m_szPkgFile, m_szOInew);

            // If unzip fail, try HardDisk (/Disk/... path not fit 6Xi)
            if (rt != 0)
            {
                rt = ZipFunc.UnzipOneFile(m_szPkgFile, @"\DiskC\Shared\Dotnet\OpenInstaller.new");
                if (rt != 0) return false;
            }

            // Rename .new to OI 
            File.SafeRename(m_szOInew, m_szOIexe);
            return true;
        }

        // Run External checker
        public Checker.Err RunExtChecker(ref int nExitCode, ref string szErrMsg)
        {
            if (!m_bCRCReady) return Checker.Err.UnzipFail;
            // The checker is refreshed both before and after its file is extracted.
            m_checker.Update();
            ZipFunc.EStatus rt = UnzipChecker();

            // if No checker, return success
            if (rt == ZipFunc.EStatus.EOF) return Checker.Err.Success;
            if (rt != 0) return Checker.Err.UnzipFail;
            m_checker.Update();
            nExitCode = m_checker.Execute();
            // Only a positive exit code is an error; zero or a negative code yields Success.
            if (nExitCode > 0)
            {
                szErrMsg = m_checker.ErrorMessage;
                return Checker.Err.Unknow;
            }
            return Checker.Err.Success;
        }
      
        // Private Method  =========================
        private void UpdatePackageInfo()
        {
            // The XML is still read when the CRC fails, so the info and checks work while
            // extraction stays blocked.
            m_bCRCReady = File.CheckCRC(m_szPkgFile);
            // The XML is written to the \DiskC root, read, and then deleted.
            string szOIxml = @"\DiskC\" + m_szOIxml;

            // Unzip OpenInstallerConfigurationFile.xml 
            ZipFunc.EStatus rt = ZipFunc.UnzipOneFile(m_szPkgFile, m_szOIxml, szOIxml);
            // Read the xml infomation
            if (rt == 0 && System.IO.File.Exists(szOIxml))
            {
                GetPackageXmlInfo(szOIxml);
                // Finally delete it
                System.IO.File.Delete(szOIxml);
            }
        }

        private bool CheckCPU()                
        {
            // CPU check
            if (m_pkgInfo.szCPU != null)
            {
                // Only an explicit CPU mismatch fails; a missing or unrecognised cpu attribute
                // passes.
                if (Str.Equ(m_pkgInfo.szCPU, "ARM") && Platform.isX86) return false;
                if (Str.Equ(m_pkgInfo.szCPU, "X86") && Platform.isARM) return false;
            }
            return true;
        }

        private bool CheckMachineType(bool bCheckLocal)
        {
            if (m_pkgInfo.szVersion != null)
            {
                // Local - Use OptionProtect.LocalMachine instead
                // OApp    - Use OptionProtect.Machine
                string szOptionProtect = "";
                // bCheckLocal selects the local option-protect value over the application one; the
                // version attribute must contain it as a substring, case-insensitively.
                if (bCheckLocal)
                    szOptionProtect = OptionProtect.LocalMachine;
                else
                    szOptionProtect = OptionProtect.Machine;

                string szMachineType = m_pkgInfo.szVersion;
                if (szMachineType.IndexOf(szOptionProtect, System.StringComparison.CurrentCultureIgnoreCase) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        private bool CheckCEVersion()        
        {
            if (m_pkgInfo.szPlatform != null)
            {
                // The platform attribute must contain "WINDOWSCE_" followed by the OS version
                // text, compared case-insensitively.
                string szPlatform = "WINDOWSCE_" + WinOS.Ver.ToString();
                string szPackagePlatform = m_pkgInfo.szPlatform;
                if (szPackagePlatform.IndexOf(szPlatform, System.StringComparison.CurrentCultureIgnoreCase) < 0) return false;
            }
            return true;
        }

        private bool CheckMachineModel(bool bCheckLocal)
        {
            if (m_pkgInfo.szModel != null)
            {
                // Local - Use OptionProtect.LocalModel instead
                // OApp    - Use OptionProtect.Model
                string szOptionProtectModel = "";
                if (bCheckLocal)
                    szOptionProtectModel = OptionProtect.LocalModel;
                else
                    szOptionProtectModel = OptionProtect.Model;

                // Get Xml Machine Module
                string szMachineModel = m_pkgInfo.szModel;
                // The model attribute is the regex pattern, and the machine's option-protect model
                // is the text it is tested against.
                return isMatchModel(szOptionProtectModel, szMachineModel);
            }

            return true;
        }

        private bool CheckHHBType()
        {
            if (m_pkgInfo.szVersion != null)
            {
                // Get Xml Product type
                string szMachineType = m_pkgInfo.szVersion;
                // Any version attribute containing "HHB" in any case passes, and a missing
                // attribute also passes.
                if (szMachineType.IndexOf("HHB", System.StringComparison.CurrentCultureIgnoreCase) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        private ZipFunc.EStatus UnzipChecker()
        {
            // Extracts the archive entry named by the checker's NewName; the returned status lets
            // the caller tell a missing entry (EOF) from a failure.
            return ZipFunc.UnzipOneFile(m_szPkgFile, m_checker.NewName);
        }

        private bool isMatchModel(string szModel, string szMatchRule)
        {
            // The appended '$' anchors only the end. Example: rule "AB" matches model "XAB" but
            // not "ABX". An invalid pattern makes the Regex constructor throw to the caller.
            szMatchRule += '$';
            Regex rx = new Regex(szMatchRule);
            return rx.IsMatch(szModel);
        }

        private void GetPackageXmlInfo(string szXmlPath)
        {
            // Clear
            m_pkgInfo = new pkgInfo();
            // With the resolver set to null, external entities and DTDs are not fetched while
            // reading.
            XmlTextReader reader = new XmlTextReader(szXmlPath);
            reader.XmlResolver = null;
            // Get info
            while (reader.Read())
            {
                // Attributes are taken from the first node named Install, and the loop then stops;
                // if none is found, every field stays null.
                if (reader.Name == "Install")
                {
                    m_pkgInfo.szName     =        reader.GetAttribute("name");
                    m_pkgInfo.szCPU      =        reader.GetAttribute("cpu");
                    m_pkgInfo.szVersion  =        reader.GetAttribute("version");
                    m_pkgInfo.szPlatform =        reader.GetAttribute("platform");
                    m_pkgInfo.szModel    =        reader.GetAttribute("model");
                    m_pkgInfo.szFront    =        reader.GetAttribute("front");
                    break;
                }
            }
            // The reader is closed before the caller deletes the file.
            reader.Close();
        }

    }
}
