// Stand-in for the device's remote-monitoring agent, the process the Windows CE image starts at boot that the
// remote monitor screen (Scr_CallenoEagleEye) talks to over the point-to-point queues: it reads "status", "start"
// and "close" from "StationRead" and answers on "StationWrite" with its state (Unready, Preparing, Ready, Connected)
// followed by its connection password (empty while it is off). Here it runs in the process, started with the first
// queue the process opens. "start" makes a new password and starts preparing the link to the monitoring service;
// there is no such service to reach from here, so it stays Preparing (never Ready or Connected) until "close".
using System;
using System.Text;
using System.Threading;

namespace System.MessagingCE
{
	internal static class RemoteMonitorAgent
	{
		private static string s_state = "Unready";
		private static string s_password = "";

		internal static void Start()
		{
			P2PMessageQueue read = new P2PMessageQueue(true, "StationRead");
			P2PMessageQueue write = new P2PMessageQueue(false, "StationWrite");
			Thread t = new Thread(() =>
			{
				while (true)
				{
					Message msg = new Message();
					if (read.Receive(msg, -1) != ReadWriteResult.OK) continue;
					string word = Encoding.ASCII.GetString(msg.MsgContent);
					if (word == "start" && s_state == "Unready")
					{
						s_state = "Preparing";
						s_password = new Random().Next(1000000).ToString("D6");
					}
					else if (word == "close")
					{
						s_state = "Unready";
						s_password = "";
					}
					else if (word != "status" && word != "start")
						continue;
					write.Send(new Message(Encoding.ASCII.GetBytes(s_state), false));
					write.Send(new Message(Encoding.ASCII.GetBytes(s_password), false));
				}
			});
			t.IsBackground = true;
			t.Start();
		}
	}
}
