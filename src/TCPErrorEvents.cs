/*
 * Static handlers for TCP connection failures of OcApiTCP, with all state in static fields shared
 * between the event handlers and the dialog threads started here. InitDipole initializes the
 * library; on failure it picks a localized hint from the error code and shows the network settings
 * dialog, which ends the process. On success it loads RetryMax and DelayTime and subscribes to the
 * library's retry events. TCPRetrying counts attempts and drives an error box on its own thread,
 * cancelling once the count exceeds RetryMax; TCPRetried closes the box and resets the count, and
 * TCPRetryResult records whether the server answered.
 */
using System;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Globalization;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Threading;
using System.Diagnostics;

namespace Calleno.MMICommon
{
    internal sealed class TCPErrorEvents
    {
        #region DataMember
        /// <summary>
        /// Attempts in the current failure run; reset by TCPRetried, and by TCPRetryResult when a
        /// restart succeeds.
        /// </summary>
        static int m_nRetryNO = 0;
        /// <summary>
        /// Defaults, overridden by the RetryMax and DelayTime config values in LoadNetworkConfig; a
        /// 5000 ms wait is shown to the user as 5 seconds.
        /// </summary>
        static int m_nRetryMax = 3;
        static int m_nRetryWait = 5000;
        static int m_nRetryWaitInRestart = 1000; //檢查連線狀態緩衝時間, 一秒檢查一次

        static bool m_bServerIsActive = false; //Server是否存活

        static string m_szShowMsg = "";
        /// <summary>
        /// Counts true results reported by the settings dialog and becomes the command-line
        /// argument when that dialog relaunches the application.
        /// </summary>
        static uint m_nAutoRetryCount = 0;

        /// <summary>
        /// Created on m_ErrorMsgThread by ErrorMsgProcess; TCPRetrying polls every 100 ms until it
        /// is non-null before using it.
        /// </summary>
        static TCPErrorBox m_ErrorBox = null;
        static MMI_Thread m_ErrorMsgThread = null;

        static Frm_MMIMessageBox m_RestartMsg = null;
        static MMI_Thread m_RestartMsgThread = null;

        static bool bStopRetry = false; //Retry旗標
        #endregion

        #region PropertyMember

        #endregion

        #region Public Method

        public static void InitDipole()
        {
           // The .old settings file is removed, if present, before the library is initialized.
           string csFileDel = "\\DiskC\\OCRes\\Common\\DipoleSettings.old";
           Tools.Disk.File.CheckAndRemove(csFileDel);
            OcApiTCP.TInitialErrorCode uErrorCode = OcApiTCP.InitOcFormLibrary();

            if (OcApiTCP.TInitialErrorCode.NO_ERROR != uErrorCode)
            {
               // The locale is set before any ResMap lookup: two specific UI culture LCIDs select
               // their own locale values and all others use 0.
               if (CultureInfo.CurrentUICulture.LCID == 1028) ResMap.Locale = 1;
               else if (CultureInfo.CurrentUICulture.LCID == 2052) ResMap.Locale = 119;
               else ResMap.Locale = 0;

               // Each listed init error gets its own hint, two of them with the configured
               // SerialNo appended; other codes fall back to an IP-connect hint when TransferMode
               // is "1" and to a kernel error hint otherwise.
               if (uErrorCode == OcApiTCP.TInitialErrorCode.UnableToFindOcDevice)
               {
                  m_szShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::FindFailMsg") + Scr_ClientConf.ConfigFile.GetConfigNodeValue("SerialNo") + ResMap.Lookup("TCP::Hint::FindAnotherCnc");
               }
               else if (uErrorCode == OcApiTCP.TInitialErrorCode.TargetCNCFound)
               {
                  m_szShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::FindFailMsg") + Scr_ClientConf.ConfigFile.GetConfigNodeValue("SerialNo");
               }
               else if (uErrorCode == OcApiTCP.TInitialErrorCode.UserCancelSearch)
               {
                  m_szShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::UserCancelAutoConnet");
               }
               else if (uErrorCode == OcApiTCP.TInitialErrorCode.SearchTimeout)
               {
                  m_szShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::SearchTimeout");
               }
               else if (uErrorCode == OcApiTCP.TInitialErrorCode.Delay5sFail)
               {
                  m_szShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::DelayTimeFail");
               }
               else if (Scr_ClientConf.ConfigFile.GetConfigNodeValue("TransferMode") == "1")
               {
                  m_szShowMsg = "Hint:" + ResMap.Lookup("TCP::Hint::IPConnectFail");
               }
               else
               {
                  m_szShowMsg = "Hint:" + ResMap.Lookup("TCP::KernelError");
               }

               // NetworkSettingDialogShow runs on this thread and ends by killing the process, so
               // the setup below runs only after a successful init.
               NetworkSettingDialogShow();
            }


            m_nAutoRetryCount = 0;
            LoadNetworkConfig();
            Calleno.OpenCNC.OcApiTCP.TCPRetrying += new OcApiTCP.RetryingEventHandler(TCPRetrying);
            Calleno.OpenCNC.OcApiTCP.TCPRetried += new OcApiTCP.RetriedEventHandler(TCPRetried);
            Calleno.OpenCNC.OcApiTCP.TCPConfirmRetry += new OcApiTCP.ConfirmRetryEventHandler(TCPRetryResult);
        }

        public static void LoadKernelServerConfig()
        {
           string szRunServer = Scr_ClientConf.ConfigFile.GetConfigNodeValue("KernelServer");
            if(szRunServer == "1")
            {
                RunKernelServer();
            }
        }
        #endregion

        #region Private Method

        private static void LoadNetworkConfig()
        {
            string szValue = null;

            szValue = Scr_ClientConf.ConfigFile.GetConfigNodeValue("RetryMax");
            // An empty value keeps the default (3 retries, 5000 ms); RetryMax "0" makes
            // ErrorMsgProcess skip its message loop and TCPRetrying cancel on the first attempt.
            if (szValue.Length > 0)
                m_nRetryMax = Num.FastIntParse(szValue);

            szValue = Scr_ClientConf.ConfigFile.GetConfigNodeValue("DelayTime");
            if (szValue.Length > 0)
                m_nRetryWait = Num.FastIntParse(szValue);
        }

        private static void RunKernelServer()
        {
            string szFileServerPath = @"\DiskC\Shared\DOTNET\OCAPIServer_WINCE.exe";
            Tools.Disk.File.CheckAndExecute(szFileServerPath, "NO_UI");
        }

        private static void ErrorMsgProcess()
        {
            // Runs on m_ErrorMsgThread: the box is centered on the primary screen and its message
            // loop blocks this thread until the box closes, skipped entirely when RetryMax is 0 or
            // less.
            m_ErrorBox = new TCPErrorBox();
            m_ErrorBox.SetTitle(ResMap.Lookup("TCP::InternetError"));
            m_ErrorBox.Location = new Point(Screen.PrimaryScreen.Bounds.Width / 2 - m_ErrorBox.Width / 2,
                                                         Screen.PrimaryScreen.Bounds.Height / 2 - m_ErrorBox.Height / 2);
            m_ErrorBox.Activate();
           if (m_nRetryMax > 0) Application.Run(m_ErrorBox);
            m_ErrorBox.CloseSafe();

            string szAppPath, szFullPath;
            {
                // A Cancel result relaunches the same executable with arguments "0 1" and kills
                // the current process.
                if (m_ErrorBox.DialogResult == DialogResult.Cancel)
                {
                    szAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    szFullPath = Path.Combine(szAppPath, AppDomain.CurrentDomain.FriendlyName);
                    ProcessStartInfo PSI = new ProcessStartInfo(szFullPath, "0 1");
                    Process.Start(PSI);
                    Process.GetCurrentProcess().Kill();
                }
            }
        }

        private static void NetworkSettingProcess()
        {
            // Shows the settings dialog on a separate MMI_Thread and blocks the caller until that
            // thread ends.
            MMI_Thread NetworkSettingThread = new MMI_Thread(new ThreadStart(NetworkSettingDialogShow));
            NetworkSettingThread.Start();
            NetworkSettingThread.Join();
        }

        private static void SetAutoRetry(bool bRet)
        {
            if (bRet)
            {
                m_nAutoRetryCount++;
            }
        }

        private static void NetworkSettingDialogShow()
        {
           Dipole.Frm_ClientErrorConf frmClientSetting = new Dipole.Frm_ClientErrorConf();
            frmClientSetting.setPromptMsg(m_szShowMsg);
            frmClientSetting.GetRetryResultProc = new Dipole.Frm_ClientErrorConf.RegisterGetRetryResult(SetAutoRetry);
            frmClientSetting.Location = new Point(Screen.PrimaryScreen.Bounds.Width / 2 - frmClientSetting.Width / 2, Screen.PrimaryScreen.Bounds.Height / 2 - frmClientSetting.Height / 2);
            frmClientSetting.Activate();
            Application.Run(frmClientSetting);
            DialogResult x = frmClientSetting.DialogResult;
            {
                // The dialog reports results through SetAutoRetry while it runs. OK relaunches the
                // executable with m_nAutoRetryCount as its only argument, e.g. "2" after two true
                // results; any other result just exits. Either way the process is killed
                // afterwards.
                if (x == DialogResult.OK)
                {
                    string szRetryVal = m_nAutoRetryCount.ToString();
                    string szAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    string szFullPath = Path.Combine(szAppPath, AppDomain.CurrentDomain.FriendlyName);
                    ProcessStartInfo PSI = new ProcessStartInfo(szFullPath, szRetryVal);
                    Process.Start(PSI);
                }

                frmClientSetting.Dispose();
                WinApi.CloseHandle(Sys.InstanceHandle);
                Process.GetCurrentProcess().Kill();
            }
        }

        private static void RestartingMsg()
        {
            // Runs on m_RestartMsgThread; the message loop blocks that thread until the box
            // closes, while TCPRetrying updates its prompt.
            m_RestartMsg = new Frm_MMIMessageBox();
            m_RestartMsg.SetLayout(ResMap.Lookup("MMI::Setup::Restarting") + ".    ", "", "");
            m_RestartMsg.Auto = true;
            m_RestartMsg.Activate();
            Application.Run(m_RestartMsg);
        }

        private static void TCPRetrying(OcApiTCP.TErrorCode uErrorNO, string lpFunctionName, ref bool bCancel)
        {
            m_nRetryNO++;

            // Restart mode: the restart message is started once, its trailing dots cycle with
            // m_nRetryNO % 6 (attempt 8 shows two dots), and each attempt waits
            // m_nRetryWaitInRestart ms.
            if (bStopRetry)
            {
                if (m_RestartMsgThread == null)
                {
                    m_RestartMsgThread = new MMI_Thread(new ThreadStart(RestartingMsg));
                    m_RestartMsgThread.Start();
                }

                if (m_RestartMsg != null)
                {
                    string szDotMark = "";
                    for (int i = 0; i < m_nRetryNO % 6; i++)
                    {
                        szDotMark += ".";
                    }

                    m_RestartMsg.SetPrompt(ResMap.Lookup("MMI::Setup::Restarting") + szDotMark);
                }

                MMI_Thread.Sleep(m_nRetryWaitInRestart);

                // After more than 200 attempts the failure is shown, the message thread is closed
                // and joined, and after 3 × 1000 ms the executable is relaunched without arguments
                // and the current process killed.
                if (m_nRetryNO > 200)
                {
                    m_RestartMsg.SetPrompt(ResMap.Lookup("MMI::Setup::RestartFail"));
                    bStopRetry = false;

                    if (m_RestartMsg != null)
                        m_RestartMsg.CloseSafe();
                    m_RestartMsgThread.Join();

                    MMI_Thread.Sleep(3 * m_nRetryWaitInRestart);

                    string szAppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    string szFullPath = Path.Combine(szAppPath, AppDomain.CurrentDomain.FriendlyName);
                    ProcessStartInfo PSI = new ProcessStartInfo(szFullPath, "");
                    Process.Start(PSI);
                    Process.GetCurrentProcess().Kill();
                    bCancel = true;
                }
            }
            else
            {
                // Normal mode: the error box thread starts on the first failure and is reused
                // while m_ErrorMsgThread is set.
                if (m_ErrorMsgThread == null)
                {
                    m_ErrorMsgThread = new MMI_Thread(new ThreadStart(ErrorMsgProcess));
                    m_ErrorMsgThread.Start();
                }

                // Once the count passes RetryMax (with the default 3, on the fourth call) bCancel
                // tells the caller to stop, and the box is cancelled and its thread joined.
                if (m_nRetryNO > m_nRetryMax)
                {
                    bCancel = true;
                    while (m_ErrorBox == null)
                    {
                        MMI_Thread.Sleep(100);
                    }
                    m_ErrorBox.Cancel();
                    m_ErrorMsgThread.Join();
                    return;
                };

                while (m_ErrorBox == null)
                {
                    MMI_Thread.Sleep(100);
                }

                // The message holds the attempt count, then a help text for the code or, when none
                // exists, the code in hex, then the wait in whole seconds, with spaces added only
                // next to non-empty delay texts.
                string szErrorMsg = Dipole.Error.ErrorCodeHelp(uErrorNO);
                string szMsg = ResMap.Lookup("TCP::Retry") + ": " + m_nRetryNO.ToString();
                if (szErrorMsg != null)
                {
                    szMsg += "\n\n" + szErrorMsg + "\n";
                }
                else
                {
                    szMsg += string.Format("\n{0}: 0x{1,04:X}\n", ResMap.Lookup("TCP::ErrorCode"), uErrorNO);
                }
                szMsg += "\n" + ResMap.Lookup("TCP::RetryDelay1") + (ResMap.Lookup("TCP::RetryDelay1").Length == 0 ? "" : " ") + m_nRetryWait / 1000
                        + (ResMap.Lookup("TCP::RetryDelay2").Length == 0 ? "" : " ") + ResMap.Lookup("TCP::RetryDelay2") + "...";
                m_ErrorBox.SetErrMsg(szMsg);
                // This handler blocks for m_nRetryWait ms, during which the user can cancel the
                // box.
                MMI_Thread.Sleep(m_nRetryWait);

                // If the user cancelled, the box thread is joined and the settings dialog is
                // shown; otherwise the box switches to a retrying message.
                if (m_ErrorBox.DialogResult == DialogResult.Cancel)
                {
                    m_ErrorMsgThread.Join();
                    NetworkSettingProcess();
                }
                else 
                {
                    m_ErrorBox.SetErrMsg(ResMap.Lookup("TCP::Retry") + ": " + m_nRetryNO.ToString() + "\n" + ResMap.Lookup("TCP::Retrying") + "...");
                }
            }
        }

        private static void TCPRetried(string lpFunctionName)
        {
            // Acts only when a box exists; closing, joining, disposing and nulling it lets the
            // next failure start a fresh box and count from 0.
            if (m_ErrorBox != null)
            {
                m_ErrorBox.CloseSafe();
                m_ErrorMsgThread.Join();
                m_ErrorMsgThread = null;
                m_ErrorBox.Dispose();
                m_ErrorBox = null;
                m_nRetryNO = 0;
            }
        }

        private static void TCPRetryResult(bool bSuccess)
        {
            // Server state is updated only during a retry run; a success while in restart mode
            // ends that mode and closes the restart message.
            if (m_nRetryNO > 0)
            {
                m_bServerIsActive = bSuccess;
            }

            if (bStopRetry && m_bServerIsActive)
            {
                bStopRetry = false;
                m_nRetryNO = 0;
                if (m_RestartMsg != null)
                    m_RestartMsg.CloseSafe();
            }
        }
        #endregion


    }
}
