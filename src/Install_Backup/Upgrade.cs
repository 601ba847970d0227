/*
 * Runs firmware and boot-picture upgrades and swaps staged program files into place. ARM work goes
 * through an external ImgUpdate.exe, started with a one-letter command and a file path. The caller
 * polls the process every 300 ms and casts its exit code to ErrorCode. x86 work copies files
 * directly. ARMImage shares two static fields with a separate UI thread that hosts a progress box.
 * It starts that thread before launching the process and aborts it afterwards. NeedReboot and
 * CheckFlagAndReboot decide whether the modal restart dialog is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Threading;
namespace Calleno.MMICommon.Install_Backup
{
    class Upgrade
    {
        //
        // return value of ARMImage and X86Image
        //
        public enum ErrorCode
        {
            SUCCESS                 = 0,    // SUCCESS
            /// <summary>
            /// These aliases share the value 0, so testing against SUCCESS, NO_ERROR or OK gives
            /// the same result.
            /// </summary>
            NO_ERROR = SUCCESS, OK = SUCCESS,
            ERR_CREATE_PROC         = 0x1,  // CreateProcess failed
            ERR_EXCEPTION_IMG_UPDATE = 0x2,  // Image upgrade process throws exception

            ERR_INVALID_HANDLE      = 0x01000001,
            ERR_OPEN_FILE           = 0x10000004,
            ERR_FILE_TYPE           = 0x10000005,
            ERR_READ_FILE           = 0x10000006,
            ERR_WRITE_FILE          = 0x10000007,
            ERR_CHECKSUM_FAULT      = 0x10000008,
            ERR_INVALID_TOC         = 0x10000009,
            ERR_CREATE_DEV          = 0x1000000A,
            ERR_READ_DEV            = 0x1000000B,
            ERR_WRITE_DEV           = 0x1000000C,
            ERR_ERASE_DEV           = 0x1000000D,
            ERR_GET_DEV_INFO        = 0x1000000E,
            ERR_BOOTSECTION         = 0x1000000F,
            ERR_IMG_SIZE            = 0x10000010,

            ERR_INVALID_CMD         = 0x10000020,

            ERR_IMG_NOSUPPORT       = 0x10000030,

            ERR_BMPSECTION          = 0x10000060,
            ERR_BMP_MORE_SIZE       = 0x10000070,
            ERR_BMP_UNKOWN_SIZE     = 0x10000080,
            ERR_BMP_FORMAT          = 0x10000090,
            ERR_BMP_WIDTH           = 0x100000A0,
            ERR_BMP_HEIGHT          = 0x100000B0,
            ERR_BMP_PIXEL           = 0x100000C0,
            ERR_BMP_DATA_SIZE       = 0x100000D0,

            ERR_OLD_NKVER           = 0x10000100,

            ERR_IMG_UPGRADE         = 0x20000001
        }
        /// <summary>
        /// 0x102 is the Win32 WAIT_TIMEOUT result of WaitForSingleObject; the polling loops keep
        /// waiting while this is returned and stop on any other result.
        /// </summary>
        const Int32 m_WAIT_TIMEOUT          = 0x102;
        /// <summary>
        /// Assigned on the progress thread by StartProgress and read from the thread running
        /// ARMImage; it is null until that thread has built the form, so the first polls may skip
        /// their updates.
        /// </summary>
        static Frm_ProgressBox m_ProgressBoxEntry;
        static MMI_Thread m_ProgressMsgThread;

        public static void CheckFlagAndReboot()
        {
            // The flag file is deleted before the dialog appears, so the pending restart is
            // consumed even if the dialog ends in a reboot.
            if (File.Exists("\\DiskC\\Reboot.img"))
            {
                File.Delete("\\DiskC\\Reboot.img");
                Disk.WaitFileWriteBackDisk();
                ShowRestartDialog();
            }
        }

        //
        // Upgrade ARM Standard and Embedded Image File 
        //
        public static ErrorCode ARMImage(String szImageName)
        {
            ErrorCode eEC = ErrorCode.ERR_IMG_UPGRADE;
            // The thread is started only if none is running; the form gets its own thread because
            // Application.Run blocks in a message loop while ARMImage keeps polling.
            if (m_ProgressMsgThread == null)
            {
                m_ProgressMsgThread = new MMI_Thread(StartProgress);
                m_ProgressMsgThread.Start();
            }
            try
            {
                Int32           iEC             = -1;
                // The process is started with command "U" and the image path; the wrapper's result
                // is compared with 1 to detect a successful launch.
                WinApi.PROCESS_INFORMATION  pi  = new WinApi.PROCESS_INFORMATION();
                // execute and wait image update execute file, 
                Int32           iRes            = WinApi.CreateProcess("\\DiskC\\Shared\\Dotnet\\ImgUpdate.exe", "U " + szImageName,
                                                                          IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, pi);

                // if image update execute file create successfully
                if (iRes == 1)
                {
                    // Progress advances by one per 300 ms timeout and stops at 99, so it shows
                    // elapsed time rather than real progress; for example, after about 30 s the
                    // bar holds at 99 until the process ends.
                    Int32 progress = 0;
                    while (WinApi.WaitForSingleObject(pi.hProcess, 0x12C) == m_WAIT_TIMEOUT)
                    {
                        if (m_ProgressBoxEntry != null)
                        {
                            if (progress < 99)
                                progress++;                          
                            m_ProgressBoxEntry.Update(ResMap.Lookup("MMI::Setup::ImgUpgrade::DontTouch"), progress);
                        }
                    }
                    // iEC keeps -1 only if GetExitCodeProcess fails to write it; otherwise the
                    // process's exit code becomes the result.
                    WinApi.GetExitCodeProcess(pi.hProcess, out iEC);
                    eEC = (ErrorCode)iEC;
                }
                else
                {
                    eEC = ErrorCode.ERR_CREATE_PROC;
                }
            }
            catch
            {
                // Any exception thrown while launching or waiting is reported as
                // ERR_EXCEPTION_IMG_UPDATE rather than propagated.
                eEC = ErrorCode.ERR_EXCEPTION_IMG_UPDATE;
            }
            finally
            {
                // The bar is set to 100 on both success and failure before the thread is stopped.
                if (m_ProgressBoxEntry != null)
                    m_ProgressBoxEntry.Update(ResMap.Lookup("MMI::Setup::ImgUpgrade::DontTouch"), 100);
            }
            // Aborting ends the progress thread and its message loop; clearing the field lets the
            // next call start a fresh thread.
            m_ProgressMsgThread.Abort();
            m_ProgressMsgThread = null;
            return eEC;
        }

        //
        // Get ARM boot-picture format
        //
        public static ErrorCode PrevCheckARMBootPicFormat(String szBMPName)
        {
            ErrorCode eEC = ErrorCode.ERR_BMP_FORMAT;
            // this function is for ARM platform only
            if (Platform.isARM)
            {
                // Command "C" checks the bitmap's format without showing progress; the loop only
                // blocks until the process exits.
                WinApi.PROCESS_INFORMATION  pi  = new WinApi.PROCESS_INFORMATION();
                // execute and wait image update execute file,
                Int32           iRes            = WinApi.CreateProcess("\\DiskC\\Shared\\Dotnet\\ImgUpdate.exe", "C " + szBMPName,
                                                                          IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, pi);

                // if image update execute file create successfully
                if (iRes == 1)
                {
                    Int32 iEC = -1;
                    while (WinApi.WaitForSingleObject(pi.hProcess, 300) == m_WAIT_TIMEOUT)
                    { }
                    WinApi.GetExitCodeProcess(pi.hProcess, out iEC);
                    eEC = (ErrorCode)iEC;
                }
                else
                {
                    eEC = ErrorCode.ERR_CREATE_PROC;
                }
            }
            else
            {
                // On other platforms no check is made and the picture is accepted.
                eEC = ErrorCode.SUCCESS;
            }
            return eEC;
        }


        //
        // Change ARM boot-picture
        //
        public static ErrorCode ARMBootPicture(String szBMPName)
        {
            ErrorCode eEC = ErrorCode.ERR_BMP_UNKOWN_SIZE;
            // Command "I" installs the bitmap as the ARM boot picture.
            WinApi.PROCESS_INFORMATION pi = new WinApi.PROCESS_INFORMATION();
            // execute and wait image update execute file,
            Int32 iRes = WinApi.CreateProcess("\\DiskC\\Shared\\Dotnet\\ImgUpdate.exe", "I " + szBMPName,
                                                            IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, pi);

            // if image update execute file create successfully
            if (iRes == 1)
            {
                Int32 iEC = -1;
                while (WinApi.WaitForSingleObject(pi.hProcess, 300) == m_WAIT_TIMEOUT)
                { }
                WinApi.GetExitCodeProcess(pi.hProcess, out iEC);
                eEC = (ErrorCode)iEC;
            }
            else
            {
                eEC = ErrorCode.ERR_CREATE_PROC;
                return eEC;
            }
            // The copy to Bootcepc.bmp runs whenever the process started, whatever exit code it
            // returned; only a failed launch skips it, and the returned code is still the
            // process's.
            Disk.File.CopyFile(szBMPName, "\\DiskC\\Bootcepc.bmp", false, true);
            return eEC;
        }
        //
        // Upgrade X86 Standard and Embedded Image File 
        //
        public static ErrorCode X86Image(String szImageName)
        {
            ErrorCode eEC = ErrorCode.ERR_IMG_UPGRADE;
            // The sum of the new image and the current NK.bin is compared with free space; for
            // example, a 40 MB image plus a 30 MB NK.bin against 60 MB free gives 70 > 60 and
            // takes the first branch.
            UInt64 imgSize = Disk.GetSize(szImageName);
            UInt64 destSize = Disk.File.GetSize("\\DiskC\\NK.bin");
            UInt64 total = imgSize + destSize;

            // If file size is larger than volume
            // then copy first and then remove
            // Otherwise, remove first and the copy later

            if (total > Disk.GetFreeSpace("\\DiskC"))
            {
                try
                {
                    // Exceptions are swallowed only in this branch, leaving ERR_IMG_UPGRADE as the
                    // result; an exception in the other branch propagates to the caller.
                    if (DiskUI.m_FileCopyBox.CopyTo(szImageName, "\\DiskC\\NK.bin", false, false))
                    {
                        eEC = ErrorCode.SUCCESS;
                    }
                }
                catch { }
            }
            else if (DiskUI.m_FileCopyBox.CopyTo(szImageName, "\\DiskC\\NK.bin", false, true))
            {
                eEC = ErrorCode.SUCCESS;
            }
            return eEC;
        }

        //
        // Change X86 boot-picture
        //
        public static ErrorCode X86BootPicture(String szBMPName)
        {
            // ERR_WRITE_DEV is returned whenever the copy reports false.
            ErrorCode eEC = ErrorCode.ERR_WRITE_DEV;

            bool bRes = Disk.File.CopyFile(szBMPName, "\\DiskC\\Bootcepc.bmp", false, true);
            if (bRes == true)
            {
                eEC = ErrorCode.SUCCESS;
            }
            return eEC;
        }

        /// <summary>
        /// Replaces SB.exe with a staged SB.new, keeping the current executable as a backup;
        /// leftover backups are removed on the next call.
        /// </summary>
        public static void SB()
        {
            // Rename SYSBUILD for PC
            string SB = @"\DiskC\SB.new";
            string del = @"\DiskC\SB.del";
            string del2 = @"\DiskC\SB.del2";
            string SBexe = @"\DiskC\SB.exe";
            // Remove old copies
            Disk.File.CheckAndRemove(del);
            Disk.File.CheckAndRemove(del2);
            // Rename the SYSBUILD.new
            if (File.Exists(SB))
            {
                if (File.Exists(SBexe))
                {
                    // SB.del may still be present after the removal attempt above, so the current
                    // executable is moved to SB.del2 instead.
                    if (!File.Exists(del))
                    {
                        //Rename Current SB
                        Disk.File.CheckAndMove(SBexe, del);
                    }
                    else
                    {
                        Disk.File.CheckAndMove(SBexe, del2);
                    }
                }
                //Modfiy the name
                Disk.File.CheckAndMove(SB, SBexe);
            }
        }

        /// <summary>
        /// Swaps in SEE_Station.new the same way as SB, but with one backup name, SEE_Station.old.
        /// </summary>
        public static void SEE_Station()
        {
            string SB = @"\DiskC\SEE\bin\SEE_Station.new";
            string old = @"\DiskC\SEE\bin\SEE_Station.old";
            string SBexe = @"\DiskC\SEE\bin\SEE_Station.exe";
            // Remove old copy
            Disk.File.CheckAndRemove(old);
            // Rename the SEE_Station.new
            if (File.Exists(SB))
            {
                if (File.Exists(SBexe))
                {
                    // Rename Current SEE_Station
                    Disk.File.CheckAndMove(SBexe, old); 
                }
                //Modfiy the name
                Disk.File.CheckAndMove(SB, SBexe);
            }
        }

        public static Boolean NeedReboot()
        {
            // Both upgrade steps run on every call, with no short-circuit. Upgrade_OpenInstaller
            // returns false on every path, so the result depends only on Upgrade_KbdHID.
            Boolean needReboot = false;

            if (Upgrade_KbdHID())
            {
                needReboot = true;
            }

            if (Upgrade_OpenInstaller())
            {
                needReboot = true;
            }

            return needReboot;
        }

        /// <summary>
        /// The private constructor prevents instances, so only the static members are usable.
        /// </summary>
        private Upgrade()
        {
        }

        /// <summary>
        /// Runs on the progress thread; Application.Run blocks there until the form closes or the
        /// thread is aborted.
        /// </summary>
        private static void StartProgress()
        {
            m_ProgressBoxEntry = new Frm_ProgressBox();
            // Hiding the control box removes the window's close button, so the user cannot dismiss
            // the box during the upgrade.
            m_ProgressBoxEntry.ControlBox = false;
            m_ProgressBoxEntry.Activate();
            Application.Run(m_ProgressBoxEntry);
        }

        /// <summary>
        /// Applies only on ARM. It returns true when a keyboard driver was swapped, or an old one
        /// is still pending removal, meaning a restart is needed.
        /// </summary>
        static bool Upgrade_KbdHID()
        {
            if (Platform.isARM)
            {
                Disk.File.CheckAndRemove(@"\DiskC\OpenCNC\Bin\KbdHID.del");
                Disk.File.CheckAndRemove(@"\DiskC\OpenCNC\Bin\KbdHID.CRC");
                // If KbdHID.del survives the removal attempt, the old driver is still pending
                // removal, so a restart is requested.
                if (File.Exists(@"\DiskC\OpenCNC\Bin\KbdHID.del"))
                {
                    return true;
                }

                if (File.Exists(@"\DiskC\OpenCNC\Bin\KbdHID2.dll"))
                {
                    if (File.Exists(@"\DiskC\OpenCNC\Bin\KbdHID.dll"))
                    {
                        // The current driver is copied to KbdHID.CRC and that copy's CRC is
                        // compared with the staged KbdHID2.dll. The copy is deleted on the next
                        // call.
                        Disk.File.CopyFile(@"\DiskC\OpenCNC\Bin\KbdHID.dll", @"\DiskC\OpenCNC\Bin\KbdHID.CRC", false, true);
                        string src = "";
                        string dst = "";

                        Disk.File.GetCRC(@"\DiskC\OpenCNC\Bin\KbdHID.CRC", ref src);
                        Disk.File.GetCRC(@"\DiskC\OpenCNC\Bin\KbdHID2.dll", ref dst);
                        // Matching CRCs mean the staged driver is the same as the current one, so
                        // it is discarded and no restart is needed.
                        if (src == dst)
                        {
                            Disk.File.CheckAndRemove(@"\DiskC\OpenCNC\Bin\KbdHID2.dll");
                            return false;
                        }
                        Disk.File.CheckAndMove(@"\DiskC\OpenCNC\Bin\KbdHID.dll", @"\DiskC\OpenCNC\Bin\KbdHID.del");
                    }
                    // If no current driver exists, the staged one is simply renamed into place;
                    // either way a restart is requested.
                    Disk.File.CheckAndMove(@"\DiskC\OpenCNC\Bin\KbdHID2.dll", @"\DiskC\OpenCNC\Bin\KbdHID.dll");
                    return true;
                }

            }
            return false;

        }

        static bool Upgrade_OpenInstaller()
        {
            // Despite its name, del is the staged OpenInstaller.new that replaces the executable
            // in src.
            String del = @"\DiskC\Shared\Dotnet\OpenInstaller.new";
            String src = @"\DiskC\Shared\Dotnet\OpenInstaller.exe";

            if (!File.Exists(del))
                return false;


            string srcCrc = "";
            string dstCrc = "";
            Disk.File.GetCRC(src, ref srcCrc);
            Disk.File.GetCRC(del, ref dstCrc);
            // Identical CRCs mean nothing changed, so the staged file is deleted; otherwise
            // SafeRename puts it in place of the executable.
            if (srcCrc == dstCrc)
            {
                Disk.File.CheckAndRemove(del);
                return false;
            }

            Disk.File.SafeRename(del, src);
            return false;
        }

        public static void ShowRestartDialog()
        {
            // The dialog is modal, so the caller is blocked until it closes.
            System.Windows.Forms.Form frmReboot = new frmReboot();
            // ShowDialog shows it; desktop Windows Forms refuses a modal dialog that is already visible.
            frmReboot.TopMost = true;
            frmReboot.ShowDialog();
        }


    }
}
