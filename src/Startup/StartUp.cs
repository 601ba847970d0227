/*
 * Starts the MMI user interface process. Run prepares the core, the auto-test hooks and system
 * state, then hands off to MMI_Entry. MMI_Entry can first make sure only one instance runs by
 * using the named event "CncMon". It then sets up the message queue, the network settings and,
 * when a transfer mode is configured, the TCP link. After loading the kernel server config and
 * recovering data after an install, it runs the background form's message loop and logs startup
 * and shutdown around it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Calleno.OpenCNC.Core;
using Calleno.OpenCNC.Threading;
using Calleno.MMICommon.Install_Backup;
using Calleno.MMICommon.BackupRestore;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Startup
{
	  public sealed class Startup
	  {
		    public static void Run(string[] args)
		    {
		  	    CoreAPI.SetMMICore();
            Tools.AutoTest.Init();
            // Must be cleared before Sys.Init and MMI_Entry so that later OcApi calls see the UI
            // as already started.
            CncSetting.StartUp = false; // Let OcApi know UI has already started
            Sys.Init();
            MMI_Entry(args);
		    }

	      static void MMI_Entry(string[] args)
	      {
	          const int ERROR_ALREADY_EXISTS = 183;
	  	    // The single-instance check is skipped only when a second argument parses to a nonzero
	  	    // number; otherwise attempts 1 to 5 run.
	  	    if (args.Length < 2 ||  Num.IntParse(args[1]) == 0)
	  	    {
              // Attempt 1 runs at once and attempts 2 to 5 each wait one second first, so a second
              // instance gives up after about four seconds and returns without showing any UI.
              for (int i = 1; ; i++)
              {
                  if (i > 5)
                      return;

                  if (i > 1)
                      Calleno.OpenCNC.Threading.MMI_Thread.Sleep(1000);

                  Sys.InstanceHandle = WinApi.CreateEvent(IntPtr.Zero, false, false, "CncMon");
                  // This is valid only because CreateEvent is imported with SetLastError; a named
                  // event that already exists still returns a handle, so it is closed below before
                  // retrying.
                  int lastErr = Marshal.GetLastWin32Error();

                  // On success the handle stays open for the life of the process, so later starts
                  // see ERROR_ALREADY_EXISTS.
                  if (lastErr != ERROR_ALREADY_EXISTS)
                      break;

                  WinApi.CloseHandle(Sys.InstanceHandle);
              }
	  	    }

          SB.InitMsgQueue();
          SB.WriteMsg(30, "MMI: StartUp");
          SB.CheckAndRemoveRedundantFile();
          NetworkSetting.Init();

          Init.DelStdFilesInOCRes();
          
          if (Scr_ClientConf.ConfigFile.GetConfigNodeValue("TransferMode") != "0")
	  	    {
              string localServerTemp = Scr_ClientConf.ConfigFile.GetConfigNodeValue("LocalServerTemp");
              // A nonzero LocalServerTemp skips the dipole init for this start only, because it is
              // reset to "0" for the next one.
              if (localServerTemp == "0" || localServerTemp == "")
              {
                  if (args.Length > 0)
                      OcApiTCP.RetriedTime = (uint)Num.FastIntParse(args[0]);
                  SB.WriteMsg("MMI: InitDipole");
                  TCPErrorEvents.InitDipole();
              }
              else
              {
                  Scr_ClientConf.ConfigFile.SetConfigNodeValue("LocalServerTemp", "0");
              }
	  	    }
          SB.WriteMsg("MMI: LoadKernelServerConfig"); 
          TCPErrorEvents.LoadKernelServerConfig();
          
          //Recover after Install
          if (!OcApiTCP.IsTCPMode() && System.IO.File.Exists(Paths.Dir.UserTmp + "\\StartInstall.txt"))
          {
              RestoreAction.RecoverSysDataInstall();
          }
          SB.WriteMsg("MMI: Run()"); 
          Calleno.OpenCNC.Cnc.OPLogPost((ushort)ProductLogEvent.PLOG_STARTUP, 0);
          // Blocks until the background form closes; the shutdown log and handle close run only
          // after that.
          Application.Run(new FrmBackgnd());
          Calleno.OpenCNC.Cnc.OPLogPost((ushort)ProductLogEvent.PLOG_SHUTDOWN, 0);

          WinApi.CloseHandle(Sys.InstanceHandle);
	      }

	  }
}
