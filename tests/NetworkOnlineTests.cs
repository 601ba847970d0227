/*
 * Drives the network, client/server and online-service screens end to end through TestApp: each
 * test fires an entry action, checks the type of the active screen, then reads page properties,
 * the message texts that were answered, and the DipoleSettings.xml nodes the screens write. Page
 * and Edit find the browser on the active screen that holds a component and push text through the
 * shared input line, so an Edit only works once the screen holding that input is active. Tests
 * that change saved settings, the adapter setup or the TCP link restore them in finally blocks,
 * because every later test runs in the same program.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC.Threading;
using NUnit.Framework;

namespace MMICommon.Tests
{
    /// <summary>Network, PC-client, kernel server, remote monitoring and online service (QR) screens.</summary>
    [TestFixture]
    public class NetworkOnlineTests : AppFixture
    {
        /// <summary>
        /// Reloads DipoleSettings.xml from disk on every call, so it shows what the screens have
        /// written so far. A missing node gives "" instead of throwing, which lets a test compare
        /// against an absent ServerIP.
        /// </summary>
        static string Dipole(string szNode)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Paths.Res.RePath("Common\\DipoleSettings.xml"));
            XmlNode n = doc.SelectSingleNode("/DipoleInfo/" + szNode);
            return n == null ? "" : n.InnerText;
        }

        /// <summary>
        /// Takes the first browser of the active screen whose component of that name reports a
        /// non-empty Name. First throws when no browser has it, so a call made before the right
        /// screen is shown fails at once instead of typing into the wrong page.
        /// </summary>
        static OCBrowser Page(string szComp)
        {
            return TestApp.Browsers(Sys.ScreenManager.ActiveScreen).First(b => b.get_ComponentProperty(szComp + ".Name") != "");
        }

        /// <summary>Types szText on the input line for input szComp and ends the typing; returns the messages.</summary>
        static List<string> Edit(string szComp, string szText)
        {
            // Answering collects the message texts shown while the typing runs, so a caller can
            // check a refusal such as a format error. On the UI thread the steps keep this order:
            // focus the input, fill the background browser's input line, then finish the key-in,
            // after which the focused input holds the text.
            return TestApp.Answering(() => TestApp.Ui(() =>
            {
                OCBrowser b = Page(szComp);
                b.SetFocusTo(szComp);
                Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = szText;
                b.ProcessKeyInFinish();
            }));
        }

        /// <summary>
        /// Compares against NetworkSetting.GetAdapterInfo read live on this machine, so the check
        /// of ads[0] needs at least one network adapter.
        /// </summary>
        [Test]
        public void NetSetShowsThisMachinesAdapters()
        {
            TestApp.Act("DoNetworkSet");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_NetSet>());
            List<NetworkSetting.CallenoIP_ADAPTER_INFO> ads = NetworkSetting.GetAdapterInfo();
            Assert.AreEqual(ads.Count.ToString(), TestApp.Prop("Lab_TotalPortNum.Caption"));
            Assert.AreEqual(ads[0].IPAddress, TestApp.Prop("Inp_IPAddress.Value"));

            Edit("Inp_IPAddress", "010.001.002.003");
            Assert.AreEqual("10.1.2.3", TestApp.Prop("Inp_IPAddress.Value"));
            // Three octets, one of them above 255, are refused with a format error message, and
            // the field then shows 0.0.0.0.
            Assert.That(Edit("Inp_IPAddress", "300.1.2"), Has.Some.Contains("format error"));
            Assert.AreEqual("0.0.0.0", TestApp.Prop("Inp_IPAddress.Value"));
        }

        [Test]
        public void ServerConfRefusesToStartAMissingServerAndSavesItsSettings()
        {
            // The saved auto-start flag is flipped ("1" becomes "0", anything else becomes "1"),
            // so the later check proves a write happened; both original values are kept for the
            // finally block.
            string szAutoStart = Dipole("KernelServer"), szTimeOut = Dipole("TimeOut"), szNewAutoStart = szAutoStart == "1" ? "0" : "1";
            TestApp.Act("DoConnectKernelServer");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_ServerConf>());
            // No kernel server program exists in this setup, so the start is refused with a "does
            // not exist" message.
            Assert.That(TestApp.Answering(() => TestApp.Act("DoStartKernelServer")), Has.Some.Contains("does not exist"));
            try
            {
                Edit("Inp_IsAutoStart", szNewAutoStart);
                Edit("Inp_TimeOut", "4321");
                // DoSetKernelServ writes both edited values; Dipole rereads the file to confirm
                // that they reached disk.
                TestApp.Act("DoSetKernelServ");
                Assert.AreEqual(szNewAutoStart, Dipole("KernelServer"));
                Assert.AreEqual("4321", Dipole("TimeOut"));
            }
            finally
            {
                // Writes the originals back through the client-configuration screen's ConfigFile,
                // so the next test sees them even when an assert above fails.
                Scr_ClientConf.ConfigFile.SetConfigNodeValue("KernelServer", szAutoStart);
                Scr_ClientConf.ConfigFile.SetConfigNodeValue("TimeOut", szTimeOut);
            }
        }

        /// <summary>The remote-monitoring agent's state and password: off, then preparing with a new password once enabled
        /// (no monitoring service to reach here), then off again once disabled.</summary>
        [Test]
        public void EagleEyeShowsTheAgentsStateAndEnableDisableChangeIt()
        {
            // Polls the status caption up to 50 times at 100 ms, about 5 s in all, and returns
            // whatever caption it last read, so a wrong state shows up in the assert message
            // instead of as a hang.
            Func<string, string> until = szState =>
            {
                for (int i = 0; i < 50 && TestApp.Prop("Lab_SEEStatus.Caption") != szState; i++) MMI_Thread.Sleep(100);
                return TestApp.Prop("Lab_SEEStatus.Caption");
            };
            TestApp.Act("DoShowCallenoEagleEye");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_CallenoEagleEye>());
            // The page shows the controller's serial number taken from OptionProtect.
            Assert.AreEqual(Cnc.OptionProtect.SerialNo, TestApp.Prop("Lab_SerialNo.Caption"));
            try
            {
                Assert.AreEqual("Unready", until("Unready"));
                // Enabling asks for confirmation; Yes is answered, and a message containing
                // "Enable" is expected among those shown.
                Assert.That(TestApp.Answering(() => TestApp.Act("DoEnableCallenoEagleEye"), DialogResult.Yes), Has.Some.Contains("Enable"));
                Assert.AreEqual("Preparing", until("Preparing"));
                // Once the agent is preparing, the password caption holds exactly six digits.
                StringAssert.IsMatch("^[0-9]{6}$", TestApp.Prop("Lab_SEEPassword.Caption"));
            }
            finally { TestApp.Answering(() => TestApp.Act("DoDisableCallenoEagleEye"), DialogResult.Yes); }
            // The disable in the finally block runs even when an assert fails; after it the state
            // goes back to Unready and the password caption is empty.
            Assert.AreEqual("Unready", until("Unready"));
            Assert.AreEqual("", TestApp.Prop("Lab_SEEPassword.Caption"));
            TestApp.Act("DoExitCallenoEagleEye", 1000);
        }

        /// <summary>The Wi-Fi bridge module (the stand-in, answering on this machine) walked through from the preset:
        /// login, a site survey listing its networks, the second one chosen and set with a password.</summary>
        [Test]
        public void WifiSetLogsInScansAndSetsTheSSIDOnTheModule()
        {
            TestApp.Act("DoWifiSetting");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_WifiSet>());

            // The adapter setup is kept before the preset changes it, and the finally block writes
            // it back.
            List<NetworkSetting.CallenoIP_ADAPTER_INFO> org = NetworkSetting.GetAdapterInfo();
            // Reads the saved Wi-Fi configuration from the maker's resource folder afresh on every
            // call. The // path finds WifiPlace at any depth; a missing node makes InnerText
            // throw.
            Func<string, string> saved = szNode =>
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Paths.Res.Maker.Root + "\\Common\\ConfigInfo_Wifi.xml");
                return doc.SelectSingleNode("//WifiPlace/" + szNode).InnerText;
            };
            // Starts a local HTTP listener that answers as the module, with the two network names
            // that the site survey later lists in rows 1 and 2. It is closed in the finally block
            // so that its port is released.
            System.Net.HttpListener module = WifiModule.Listen(new[] { "Office", "R&D Floor" });
            try
            {
                Assert.That(TestApp.Answering(() => TestApp.Act("DoWifiPreSet")), Has.Some.Contains("Preset"));
                Assert.AreEqual("192.168.2.2", NetworkSetting.GetAdapterInfo()[0].IPAddress);
                Assert.AreEqual("False", saved("WifiSetup"));

                // Login and scan show no message when they succeed; the status label then holds
                // the resource text for a successful login.
                Assert.That(TestApp.Answering(() => TestApp.Act("DoLoginWifiMudule")), Is.Empty);
                Assert.AreEqual(ResMap.Lookup("MMI::WifiSet::LoginSuccess"), TestApp.Prop("Lab_ModuleStatue.Caption"));
                Assert.That(TestApp.Answering(() => TestApp.Act("DoScanSSID")), Is.Empty);
                // Grid rows are numbered from 1: row 2 holds the second name, and row 3 is empty
                // because only two names were listed.
                Assert.AreEqual("R&D Floor", TestApp.Prop("SSIDGrid.Inp_SSID[2].Value"));
                Assert.AreEqual("", TestApp.Prop("SSIDGrid.Inp_SSID[3].Value"));

                // Choosing opens the list; the second row is focused on the UI thread and
                // confirmed, which copies its name into the SSID input.
                TestApp.Act("DoChooseSSID");
                TestApp.Ui(() => Page("SSIDGrid.Inp_SSID[2]").SetFocusTo("SSIDGrid.Inp_SSID[2]"));
                TestApp.Act("DoSSIDOk");
                Assert.AreEqual("R&D Floor", TestApp.Prop("Inp_SSIDName.Value"));
                Edit("Inp_Password", "p+ss&1");
                // Connect reports that it is setting the SSID; afterwards the status label holds
                // the success text, WifiSetup is True and SSIDName holds the chosen name.
                Assert.That(TestApp.Answering(() => TestApp.Act("DoWifiConnect")), Has.Some.Contains("Setting the SSID"));
                Assert.AreEqual(ResMap.Lookup("MMI::WifiSet::WifiSSIDSetOk"), TestApp.Prop("Lab_ConnectStatus.Caption"));
                Assert.AreEqual("True", saved("WifiSetup"));
                Assert.AreEqual("R&D Floor", saved("SSIDName"));
            }
            finally
            {
                // The order here is: close the listener, rerun the preset, and then restore the
                // saved adapter list on the UI thread.
                module.Close();
                TestApp.Answering(() => TestApp.Act("DoWifiPreSet"));
                TestApp.Ui(() => NetworkSetting.SetAdpaterInfo(org));
            }
        }

        [Test]
        public void ServiceUserLeadsAWechatUserToTheServiceAccountPage()
        {
            // Selecting a service user opens the service account screen; the function-key bar's
            // ActiveFenu is read on the UI thread to check that its menu was switched as well.
            TestApp.Act("DoShowServiceUser");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_ServiceUser>());
            TestApp.Act("DoSelectServiceUser");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_CallenoWechat>());
            Assert.AreEqual("SYNWechat", TestApp.Ui(() => Sys.Fenubar.ActiveFenu));
        }

        [Test]
        public void ClientConfWritesTheTransferModeAndRefusesRemoteWithoutAServer()
        {
            TestApp.Act("DoConnectRemoteServer");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_ClientConf>());
            // The server address input is present even before any server is set.
            Assert.IsNotNull(TestApp.Prop("Inp_ServerIP.Value"));

            // A local connect writes TransferMode 0 and reports that it uses the local kernel.
            List<string> p = TestApp.Answering(() => TestApp.Act("DoKernelConnect"));
            Assert.That(p, Has.Some.Contains("local kernel"));
            Assert.AreEqual("0", Dipole("TransferMode"));

            // With no ServerIP saved, a remote connect is refused with a "not set" message and
            // TransferMode stays 0.
            Assert.AreEqual("", Dipole("ServerIP"));
            p = TestApp.Answering(() => TestApp.Act("DoRemoteConnect"));
            Assert.That(p, Has.Some.Contains("not set"));
            Assert.AreEqual("0", Dipole("TransferMode"));

            Edit("Inp_ServerIP", "127.0.0.1");
            Assert.That(TestApp.Answering(() => TestApp.Act("DoRemoteConnect")), Has.Some.Contains("remote kernel"));
            Assert.AreEqual("1", Dipole("TransferMode"));
            Assert.AreEqual("127.0.0.1", Dipole("ServerIP"));
            // DoUndo puts both nodes back to 0 and empty.
            TestApp.Act("DoUndo");
            Assert.AreEqual("0", Dipole("TransferMode"));
            Assert.AreEqual("", Dipole("ServerIP"));
            // A later local connect must not write the undone address from the input back to the
            // file.
            TestApp.Answering(() => TestApp.Act("DoKernelConnect"));
            Assert.AreEqual("", Dipole("ServerIP"), "the edit undone is not written by the next connect");
        }

        [Test]
        public void OnlineServiceCommonShowsAQRCodeThatDecodesToTheMachineInfo()
        {
            TestApp.Act("DoShowServiceUser");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_ServiceUser>());
            TestApp.Act("DoShowOnlineServiceCommon");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_OnlineService>());

            // Waits up to 100 times 200 ms, about 20 s, for any PictureBox on the active screen to
            // carry an image; the controls are read on the UI thread.
            PictureBox pic = null;
            for (int i = 0; i < 100 && pic == null; i++)
            {
                MMI_Thread.Sleep(200);
                pic = TestApp.Ui(() => TestApp.Active.Controls.OfType<PictureBox>().FirstOrDefault(x => x.Image != null));
            }
            Assert.IsNotNull(pic, "no QR code shown");
            // The code fits on one page, so the page label reads 1 of 1.
            Assert.AreEqual("[ 1 / 1 ]", TestApp.Prop("Lab_PageNo.Caption"));

            // The image is copied into a new Bitmap on the UI thread, so the decode below reads a
            // bitmap of its own.
            Bitmap bmp = TestApp.Ui(() => new Bitmap(pic.Image));
            ZXing.BarcodeReader reader = new ZXing.BarcodeReader();
            // ZXing's BarcodeReader.Decode returns null when it finds no code, which the next
            // assert reports.
            ZXing.Result r = reader.Decode(bmp);
            Assert.IsNotNull(r, "the code does not decode");
            // The decoded text must begin with the fixed service address followed by JSON, and it
            // must carry the first SystemInfo entry as CNCSN.
            StringAssert.StartsWith("http://crm.example/CRM/CRMAdd.aspx?json= ", r.Text);
            StringAssert.Contains("\"CNCSN\":\"" + Calleno.MMICommon.Tools.SystemInfo.SystemInfoList[0], r.Text);

            // Resets the code and leaves the screen, so later tests do not start on the
            // online-service page.
            TestApp.Act("DoResetOnlineServiceQR"); TestApp.Act("DoOnlineServiceDone");
        }

        /// <summary>Runs one of the program's transfer forms (modal for each file until its transfer stops) on the UI thread; the finish status
        /// it reported (E_NOT_FINISH when it reported none; a failure when a dialog stays open).</summary>
        static Frm_TCPFileTransfer.TFinish Transfer(Func<Frm_TCPFileTransfer> create, string szLocal, params string[] remotes)
        {
            // Stays E_NOT_FINISH when no Stopped event fires; otherwise it holds the status
            // reported last.
            Frm_TCPFileTransfer.TFinish finish = Frm_TCPFileTransfer.TFinish.E_NOT_FINISH;
            // Application.OpenForms[0] is taken as the main form, and the transfer runs on its UI
            // thread.
            Form main = TestApp.Ui(() => Application.OpenForms[0]);
            // BeginInvoke queues the work on the UI thread without blocking this test thread,
            // which then waits for it. Start is modal for each file, so the delegate returns only
            // after every transfer has stopped, and the form is disposed there.
            IAsyncResult run = main.BeginInvoke((Action)(() =>
            {
                Frm_TCPFileTransfer frm = create();
                // With several files, Stopped can fire more than once; each firing overwrites
                // finish, so the last status reported wins.
                frm.Stopped += e => finish = e.FinishStatus;
                frm.Start(remotes.Select(r => new TFileTransferParameter { szLocalFileName = szLocal, szRemoteFileName = r }).ToList());
                frm.Dispose();
            }));
            // Waits for at most 30 s; a dialog left open keeps the delegate from returning and
            // fails here.
            Assert.IsTrue(run.AsyncWaitHandle.WaitOne(30000), "a transfer dialog stays open");
            // EndInvoke rethrows on this thread any exception raised inside the delegate.
            main.EndInvoke(run);
            return finish;
        }

        [Test]
        public void TcpFileTransferPutsTheFilesAtTheOtherEndOnlyOverThePcClientLink()
        {
            // Uses a unique temp file as the local side. The remote name keeps backslashes for the
            // controller and is converted to this system's separator so the test can read it
            // directly.
            string szLocal = Path.Combine(Path.GetTempPath(), "net_tcp_" + Guid.NewGuid().ToString("N"));
            string szRemote = Paths.CncDir.NC + "\\T_TCPSEND", szRemoteOs = szRemote.Replace('\\', Path.DirectorySeparatorChar);
            // Suffixes _0 to _9 make ten remote names for a multi-file send.
            string[] ten = Enumerable.Range(0, 10).Select(i => "_" + i).ToArray();
            File.WriteAllText(szLocal, "O1\r\nG00 X1.\r\nM30\r\n");
            try
            {
                // The shared program runs on the controller (TransferMode 0), without the link: the send does not start and reports a failure.
                Assert.AreEqual(Frm_TCPFileTransfer.TFinish.Failed, Transfer(() => new Frm_TCPFileSend(), szLocal, szRemote));

                // The link comes up as the start brings it up in PC-client mode: InitDipole, the controller on 127.0.0.1.
                TestApp.Ui(() => TCPErrorEvents.InitDipole());
                // IsTCPMode must be true after InitDipole, before any send can succeed.
                Assert.IsTrue(OcApiTCP.IsTCPMode());

                Assert.AreEqual(Frm_TCPFileTransfer.TFinish.Successed, Transfer(() => new Frm_TCPFileSend(), szLocal, szRemote));
                // The received file must have the same text as the file that was sent.
                Assert.AreEqual(File.ReadAllText(szLocal), File.ReadAllText(szRemoteOs));
                // Ten sends in a row, as a COPY of ten files sends them: each reports to its dialog.
                Assert.AreEqual(Frm_TCPFileTransfer.TFinish.Successed, Transfer(() => new Frm_TCPFileSend(), szLocal, ten.Select(f => szRemote + f).ToArray()));
                // Each of the ten remote files must match the local text.
                foreach (string f in ten) Assert.AreEqual(File.ReadAllText(szLocal), File.ReadAllText(szRemoteOs + f));
                // Lists the NC folder through the file-list control on the UI thread; the names
                // are collected before the control is disposed.
                List<string> names = TestApp.Ui(() =>
                {
                    Calleno.MMICommon.OBControl.OBDipoleFileList l = new Calleno.MMICommon.OBControl.OBDipoleFileList();
                    l.DirPath = Paths.CncDir.NC;
                    List<string> r = Enumerable.Range(0, (int)l.Count).Select(i => l.GetFileName(i)).ToList();
                    l.Dispose();
                    return r;
                });
                Assert.That(names, Has.Some.StartsWith("T_TCPSEND"));

                // A download brings the remote file back to a .back copy that must match the
                // original.
                Assert.AreEqual(Frm_TCPFileTransfer.TFinish.Successed, Transfer(() => new Frm_TCPFileDownload(), szLocal + ".back", szRemote));
                Assert.AreEqual(File.ReadAllText(szLocal), File.ReadAllText(szLocal + ".back"));
                // Downloading a name that is not on the controller fails and leaves no local file
                // behind.
                Assert.AreEqual(Frm_TCPFileTransfer.TFinish.Failed, Transfer(() => new Frm_TCPFileDownload(), szLocal + ".none", szRemote + "_NONE"));
                Assert.IsFalse(File.Exists(szLocal + ".none"));
            }
            finally
            {
                // The program keeps the link until it ends; the test takes it down to leave the shared program as it was.
                typeof(OcApiTCP).GetField("m_szHost", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
                // Deletes every file the test may have made; File.Delete does not throw for a file
                // that does not exist, so an early failure still reaches every name.
                foreach (string f in new[] { szLocal, szLocal + ".back", szRemoteOs }.Concat(ten.Select(f => szRemoteOs + f))) File.Delete(f);
            }
        }

        /// <summary>
        /// A start in PC-client mode (MMI.exe in a copy of the program whose DipoleSettings say TransferMode 1): InitDipole links
        /// to the controller stand-in on 127.0.0.1 and the work record screen downloads the controller's Records.str to the PC's
        /// own folders; found empty, it gets its end row and is sent back to the controller, which takes it in.
        /// </summary>
        [Test]
        public void PcClientStartDownloadsAndSendsBackTheWorkRecord()
        {
            // Both paths are set inside the setup step so the check step can use them; szSeen
            // stays null unless the check ran to the end.
            string szPC = null, szCnc = null, szSeen = null;
            TestApp.RunCopy("2 1", szDir =>
            {
                // Before the copy starts, its DipoleSettings get TransferMode 1 and the
                // controller's Records.str is created empty.
                string szSettings = Path.Combine(szDir, "res", "StdMMIRes", "Common", "DipoleSettings.xml");
                XmlDocument doc = new XmlDocument();
                doc.Load(szSettings);
                doc.SelectSingleNode("/DipoleInfo/TransferMode").InnerText = "1";
                doc.Save(szSettings);
                szCnc = Path.Combine(szDir, "work", "OpenCNC", "User", "Records.str");
                szPC = Path.Combine(szDir, "work", "PCClient", "User", "Records.str");
                Directory.CreateDirectory(Path.GetDirectoryName(szCnc));
                File.WriteAllText(szCnc, "");
            }, szDir =>
            {
                // Returning false while the controller's file is still empty keeps the wait going;
                // a non-empty file means something was sent back.
                if (new FileInfo(szCnc).Length == 0) return false;
                // Waits 2 s before reading the PC's copy.
                MMI_Thread.Sleep(2000);
                szSeen = File.Exists(szPC) ? File.ReadAllText(szPC) : null;
                Assert.IsNotNull(szSeen, "no download to the PC");
                StringAssert.Contains("CycleEdit", szSeen);
                // The PC copy, which now contains CycleEdit, must equal what the controller holds.
                Assert.AreEqual(szSeen, File.ReadAllText(szCnc));
                return true;
            });
            Assert.IsNotNull(szSeen, "nothing was sent back to the controller");
        }

        /// <summary>The dialog of a PC-client start that finds no controller: OK with the same address is a retry and writes
        /// nothing; with a changed address it is no retry and saves the address with TransferMode 1 for the relaunch.</summary>
        [Test]
        public void ClientErrorDialogSavesAChangedServerAddressForTheRelaunch()
        {
            // The original mode and address are kept for the finally block.
            string szMode = Dipole("TransferMode"), szIP = Dipole("ServerIP");
            List<bool> retries = new List<bool>();
            // Shows the dialog on the UI thread, optionally replaces the text of its first
            // TextBox, clicks the accept button, checks for OK and records each retry flag the
            // dialog reports.
            Action<string> ok = szAddress => TestApp.Ui(() =>
            {
                Calleno.MMICommon.Dipole.Frm_ClientErrorConf f = new Calleno.MMICommon.Dipole.Frm_ClientErrorConf();
                f.GetRetryResultProc = b => retries.Add(b);
                f.Show();
                if (szAddress != null) f.Controls.OfType<TextBox>().First().Text = szAddress;
                f.AcceptButton.PerformClick();
                Assert.AreEqual(DialogResult.OK, f.DialogResult);
                f.Dispose();
            });
            try
            {
                // An unchanged address is reported as a retry, and TransferMode is not rewritten.
                ok(null);
                Assert.AreEqual(szMode, Dipole("TransferMode"));
                ok("127.0.0.2");
                // The two OKs report retry true and then false, and only the second one saves the
                // new address with TransferMode 1.
                Assert.AreEqual(new[] { true, false }, retries);
                Assert.AreEqual("127.0.0.2", Dipole("ServerIP"));
                Assert.AreEqual("1", Dipole("TransferMode"));
            }
            finally
            {
                // Restores both nodes even when an assert above fails.
                Scr_ClientConf.ConfigFile.SetConfigNodeValue("ServerIP", szIP);
                Scr_ClientConf.ConfigFile.SetConfigNodeValue("TransferMode", szMode);
            }
        }

        /// <summary>A PLC network node writes the registers a peer's packet carries and keeps receiving after a bad packet;
        /// R513 marks the peers heard from, R512 those not heard from in 0.3 s.</summary>
        [Test]
        public void PlcNetworkNodeTakesThePeersRegistersAndMarksTimeouts()
        {
            // Picks a random port in the range 41000 to 41999.
            int nPort = 41000 + new Random().Next(1000);
            CncPLCNetworkReceive rx = new CncPLCNetworkReceive(1, 100, 4, System.Net.IPAddress.Parse("224.168.100.2"), nPort, "127.0.0.1");
            // Receiving starts before the first send; a datagram sent to a port nobody listens on
            // is lost.
            rx.ReceiveBroadcastMessages();
            Action<string> send = szPacket =>
            {
                // Each packet goes out through its own UdpClient to the loopback port, followed by
                // a 300 ms wait for the receiver to act. The string length equals the byte count
                // only because ASCII encodes one byte per character.
                using (var c = new System.Net.Sockets.UdpClient()) c.Send(System.Text.Encoding.ASCII.GetBytes(szPacket), szPacket.Length, "127.0.0.1", nPort);
                MMI_Thread.Sleep(300);
            };
            // R3000 is zeroed so that the 7 read afterwards can only have come from the packet.
            Cnc.PLC.RRegister[3000] = 0;
            // Sender ID 2 maps to bit value 4, that is 1 << 2, in R512 and R513. The entry for
            // register 9999999 must not stop the valid entry for 3000 from being written.
            send("<RegPacket ID=\"2\"><R N=\"3000\" V=\"7\"/><R N=\"9999999\" V=\"1\"/></RegPacket>");
            Assert.AreEqual(7, Cnc.PLC.RRegister[3000]);
            Assert.AreEqual(4, Cnc.PLC.RRegister[513] & 4, "connected");
            Assert.AreEqual(0, Cnc.PLC.RRegister[512] & 4);
            // Sends a truncated packet, then a valid one; R3000 reading 8 shows that the receiver
            // went on after the bad packet.
            send("<RegPacket ID=\"2\"><R N=");
            send("<RegPacket ID=\"2\"><R N=\"3000\" V=\"8\"/></RegPacket>");
            Assert.AreEqual(8, Cnc.PLC.RRegister[3000], "still receiving after a bad packet");
            // After 300 ms plus 400 ms with no packet, more than the 0.3 s limit, the timer tick
            // is called directly: peer 2's bit is set in R512 and cleared in R513.
            MMI_Thread.Sleep(400);
            rx.ReceiveTimer_Tick(null);
            Assert.AreEqual(4, Cnc.PLC.RRegister[512] & 4, "timed out");
            Assert.AreEqual(0, Cnc.PLC.RRegister[513] & 4);
        }
    }
}
