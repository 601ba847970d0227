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
        static string Dipole(string szNode)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Paths.Res.RePath("Common\\DipoleSettings.xml"));
            XmlNode n = doc.SelectSingleNode("/DipoleInfo/" + szNode);
            return n == null ? "" : n.InnerText;
        }

        static OCBrowser Page(string szComp)
        {
            return TestApp.Browsers(Sys.ScreenManager.ActiveScreen).First(b => b.get_ComponentProperty(szComp + ".Name") != "");
        }

        /// <summary>Types szText on the input line for input szComp and ends the typing; returns the messages.</summary>
        static List<string> Edit(string szComp, string szText)
        {
            return TestApp.Answering(() => TestApp.Ui(() =>
            {
                OCBrowser b = Page(szComp);
                b.SetFocusTo(szComp);
                Sys.BackgndBrowser.ComponentProperty["Inl_Inputbox.Value"] = szText;
                b.ProcessKeyInFinish();
            }));
        }

        [Test]
        public void NetSetShowsThisMachinesAdapters()
        {
            TestApp.Act("DoNetworkSet");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_NetSet>());
            int nCount = NetworkSetting.GetAdapterInfo().Count;
            Assert.That(nCount, Is.GreaterThan(0));
            Assert.AreEqual(nCount.ToString(), TestApp.Prop("Lab_TotalPortNum.Caption"));
            List<NetworkSetting.CallenoIP_ADAPTER_INFO> ads = NetworkSetting.GetAdapterInfo();
            Assert.AreEqual(ads[0].IPAddress, TestApp.Prop("Inp_IPAddress.Value"));
            string[] own = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address.ToString()).ToArray();
            Assert.That(ads.Select(a => a.IPAddress), Has.Some.AnyOf(own));

            Assert.That(Edit("Inp_IPAddress", "300.1.2"), Has.Some.Contains("format error"));
            Assert.AreNotEqual("300.1.2", TestApp.Prop("Inp_IPAddress.Value"));
        }

        [Test]
        public void ServerConfRefusesToStartAMissingServerAndSavesItsSettings()
        {
            TestApp.Act("DoConnectKernelServer");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_ServerConf>());
            Assert.That(TestApp.Answering(() => TestApp.Act("DoStartKernelServer")), Has.Some.Contains("does not exist"));
            TestApp.Act("DoSetKernelServ");
            Assert.AreEqual(TestApp.Prop("Inp_IsAutoStart.Value"), Dipole("KernelServer"));
        }

        [Test]
        public void EagleEyeShowsTheSerialNumber()
        {
            TestApp.Act("DoShowCallenoEagleEye");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_CallenoEagleEye>());
            Assert.AreEqual(Cnc.OptionProtect.SerialNo, TestApp.Prop("Lab_SerialNo.Caption"));
            TestApp.Act("DoExitCallenoEagleEye", 1000);
        }

        [Test]
        public void WifiSetShowsItsPage()
        {
            TestApp.Act("DoWifiSetting");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_WifiSet>());
            Assert.IsNotNull(TestApp.Prop("Inp_SSIDName.Value"));

            List<NetworkSetting.CallenoIP_ADAPTER_INFO> org = NetworkSetting.GetAdapterInfo();
            try
            {
                Assert.That(TestApp.Answering(() => TestApp.Act("DoWifiPreSet")), Has.Some.Contains("Preset"));
                Assert.AreEqual("192.168.2.2", NetworkSetting.GetAdapterInfo()[0].IPAddress);
                XmlDocument doc = new XmlDocument();
                doc.Load(Paths.Res.Maker.Root + "\\Common\\ConfigInfo_Wifi.xml");
                Assert.AreEqual("False", doc.SelectSingleNode("//WifiPlace/WifiSetup").InnerText);
            }
            finally { TestApp.Ui(() => NetworkSetting.SetAdpaterInfo(org)); }
        }

        [Test]
        public void ServiceUserLeadsAWechatUserToTheServiceAccountPage()
        {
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
            Assert.IsNotNull(TestApp.Prop("Inp_ServerIP.Value"));

            List<string> p = TestApp.Answering(() => TestApp.Act("DoKernelConnect"));
            Assert.That(p, Has.Some.Contains("local kernel"));
            Assert.AreEqual("0", Dipole("TransferMode"));

            Assert.AreEqual("", Dipole("ServerIP"));
            p = TestApp.Answering(() => TestApp.Act("DoRemoteConnect"));
            Assert.That(p, Has.Some.Contains("not set"));
            Assert.AreEqual("0", Dipole("TransferMode"));

            Edit("Inp_ServerIP", "127.0.0.1");
            Assert.That(TestApp.Answering(() => TestApp.Act("DoRemoteConnect")), Has.Some.Contains("remote kernel"));
            Assert.AreEqual("1", Dipole("TransferMode"));
            Assert.AreEqual("127.0.0.1", Dipole("ServerIP"));
            TestApp.Act("DoUndo");
            Assert.AreEqual("0", Dipole("TransferMode"));
            Assert.AreEqual("", Dipole("ServerIP"));
        }

        [Test]
        public void OnlineServiceCommonShowsAQRCodeThatDecodesToTheMachineInfo()
        {
            TestApp.Act("DoShowServiceUser");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_ServiceUser>());
            TestApp.Act("DoShowOnlineServiceCommon");
            Assert.That(TestApp.Active, Is.TypeOf<Scr_OnlineService>());

            PictureBox pic = null;
            for (int i = 0; i < 100 && pic == null; i++)
            {
                MMI_Thread.Sleep(200);
                pic = TestApp.Ui(() => TestApp.Active.Controls.OfType<PictureBox>().FirstOrDefault(x => x.Image != null));
            }
            Assert.IsNotNull(pic, "no QR code shown");
            Assert.AreEqual("[ 1 / 1 ]", TestApp.Prop("Lab_PageNo.Caption"));

            Bitmap bmp = TestApp.Ui(() => new Bitmap(pic.Image));
            ZXing.BarcodeReader reader = new ZXing.BarcodeReader();
            ZXing.Result r = reader.Decode(bmp);
            Assert.IsNotNull(r, "the code does not decode");
            StringAssert.StartsWith("http://crm.example/CRM/CRMAdd.aspx?json= ", r.Text);
            StringAssert.Contains("\"CNCSN\":\"" + Calleno.MMICommon.Tools.SystemInfo.SystemInfoList[0], r.Text);

            TestApp.Act("DoResetOnlineServiceQR"); TestApp.Act("DoOnlineServiceDone");
        }

        [Test]
        public void TcpFileSendFailsWithoutThePcClientLink()
        {
            Assert.AreEqual("0", Dipole("TransferMode"));
            Assert.IsFalse(OcApiTCP.IsTCPMode());
            string szLocal = Path.GetTempFileName();
            Frm_TCPFileTransfer.TFinish finish = Frm_TCPFileTransfer.TFinish.Successed;
            TestApp.Ui(() =>
            {
                Frm_TCPFileSend frm = new Frm_TCPFileSend();
                frm.Stopped += e => finish = e.FinishStatus;
                frm.Start(new List<TFileTransferParameter> { new TFileTransferParameter { szLocalFileName = szLocal, szRemoteFileName = szLocal + ".sent" } });
                frm.Dispose();
            });
            Assert.AreEqual(Frm_TCPFileTransfer.TFinish.Failed, finish);
            Assert.IsFalse(File.Exists(szLocal + ".sent"));
            File.Delete(szLocal);
        }
    }
}
