/*
 * Keeps a checker program up to date and runs it. Update keeps Checker.new only when its version
 * is higher, renaming it over Checker.exe, and otherwise deletes it. Execute starts the program
 * and blocks until it exits. On a positive exit code it loads the text of CheckerMsg.txt into
 * ErrorMessage.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Calleno.MMICommon.Install_Backup
{
    public class Checker
    {
        private const string m_szChecker = @"DiskC\Shared\Dotnet\Checker.exe";
        private const string m_szCheckerNew = @"DiskC\Shared\Dotnet\Checker.new";
        private const string m_szCheckerMsg = @"CheckerMsg.txt";

        private string m_szErrMsg = "";

        public Checker()
        {
        }

        public string NewName
        {
            get { return m_szCheckerNew; }
        }

        public string ErrorMessage
        {
            get { return m_szErrMsg; }
        }

        public void Update()
        {
            System.Version OldVer = Calleno.MMICommon.Tools.Disk.File.GetVersion(m_szChecker);
            System.Version NewVer = Calleno.MMICommon.Tools.Disk.File.GetVersion(m_szCheckerNew);

            // Equal versions count as not newer, so the .new file is removed rather than renamed
            // over the current one.
            if (NewVer > OldVer)
            {
                Calleno.MMICommon.Tools.Disk.File.SafeRename(m_szCheckerNew, m_szChecker);
            }
            else
            {
                Calleno.MMICommon.Tools.Disk.File.CheckAndRemove(m_szCheckerNew);
            }
        }
        public int Execute()
        {
            Process Ps = Calleno.MMICommon.Tools.Disk.File.CheckAndExecute(m_szChecker, null);
            Ps.WaitForExit();

            int nExitCode = Ps.ExitCode;

            // Only codes above Success read the message file; zero and negative codes are returned
            // without loading a message.
            if (nExitCode > (int)Err.Success)
                ReadErrorMsg();
            return nExitCode;
        }

        private void ReadErrorMsg()
        {
            // The relative name is resolved against the process's current directory; a missing
            // file leaves the previous message in place.
            if (!System.IO.File.Exists(m_szCheckerMsg))
                return;
            StreamReader Rdr = new StreamReader(m_szCheckerMsg);
            m_szErrMsg = Rdr.ReadToEnd();
            Rdr.Close();
        }

        #region public enums
        public enum Err
        {
            Success = 0,
            UnzipFail,
            Unknow
        }
        #endregion
    }
}
