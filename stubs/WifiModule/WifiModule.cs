// Stand-in for the Wi-Fi bridge module (a repeater with a small web server) that Scr_WifiSet sets up through the
// pages it names: login.cgi / login.htm, form2RepeaterScanSetup.cgi / scan_ssid_result.htm and
// formRepeaterSSIDPassword.cgi / set_ssid_pass_result.htm. It answers on port 80 of every address of this machine
// (MMIConfig Common/WifiModuleIP points the program here). There is no radio here: the networks its site survey
// finds are the ones named on its command line (none named: the survey finds nothing).
//   mono WifiModule.exe [SSID ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

public static class WifiModule
{
    const string ADMIN = "Admin", ADMIN_PASSWORD = "";

    static bool m_bLoggedIn;
    static List<string> m_Surveyed;
    static string m_szScanResult = "Site survey not done\n";
    static string m_szSetResult = "Repeater SSID not set\n";
    static string m_szSSID, m_szPassword;

    public static void Main(string[] args)
    {
        Listen(args);
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Starts answering on port 80 with the given networks in reach; Stop the listener to end.</summary>
    public static HttpListener Listen(string[] networks)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://*:80/");
        listener.Start();
        Thread t = new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                try { c = listener.GetContext(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { break; }
                Answer(c, networks);
            }
        });
        t.IsBackground = true;
        t.Start();
        return listener;
    }

    static void Answer(HttpListenerContext c, string[] networks)
    {
        string page = c.Request.Url.AbsolutePath.TrimStart('/'), body;
        using (StreamReader r = new StreamReader(c.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
        Dictionary<string, string> form = body.Split('&').Select(p => p.Split(new[] { '=' }, 2))
            .GroupBy(p => Decode(p[0])).ToDictionary(g => g.Key, g => g.First().Length > 1 ? Decode(g.First()[1]) : "");
        Console.WriteLine(c.Request.HttpMethod + " " + page + (body.Length > 0 ? " " + body : ""));
        string answer;
        switch (page)
        {
            case "login.cgi":
                m_bLoggedIn = Field(form, "username") == ADMIN && Field(form, "password") == ADMIN_PASSWORD;
                answer = LoginPage();
                break;
            case "login.htm":
                answer = LoginPage();
                break;
            case "form2RepeaterScanSetup.cgi":
                // 1 runs a site survey, 2 publishes what it found on scan_ssid_result.htm. The survey's
                // list is published as soon as it is done too: the program drops its post of 2 unread and
                // asks for the page at once, so the page may be asked for before that post arrives.
                if (m_bLoggedIn && Field(form, "startScanUplinkAp") == "1")
                    m_Surveyed = networks.ToList();
                if (m_bLoggedIn && (Field(form, "startScanUplinkAp") == "1" || Field(form, "startScanUplinkAp") == "2") && m_Surveyed != null)
                    m_szScanResult = "Site surveyed Access Point List\nSSID\n"
                        + (m_Surveyed.Count == 0 ? "No Wireless SSID Found!\n" : string.Join("\n", m_Surveyed) + "\n");
                answer = m_bLoggedIn ? m_szScanResult : LoginPage();
                break;
            case "scan_ssid_result.htm":
                answer = m_bLoggedIn ? m_szScanResult : LoginPage();
                break;
            case "formRepeaterSSIDPassword.cgi":
                if (m_bLoggedIn)
                {
                    string ssid = Field(form, "RepeaterSSID");
                    // The repeater joins only a network its last survey found.
                    if (m_Surveyed != null && m_Surveyed.Contains(ssid))
                    {
                        m_szSSID = ssid;
                        m_szPassword = Field(form, "client_num");
                        m_szSetResult = "Repeater SSID " + m_szSSID + " and password set successfully\n";
                    }
                    else
                        m_szSetResult = "Repeater SSID " + ssid + " not found, nothing set\n";
                }
                answer = m_bLoggedIn ? m_szSetResult : LoginPage();
                break;
            case "set_ssid_pass_result.htm":
                answer = m_bLoggedIn ? m_szSetResult : LoginPage();
                break;
            default:
                c.Response.StatusCode = 404;
                answer = page + " not found\n";
                break;
        }
        try
        {
            byte[] b = Encoding.UTF8.GetBytes(answer);
            c.Response.ContentType = "text/html";
            c.Response.ContentLength64 = b.Length;
            c.Response.OutputStream.Write(b, 0, b.Length);
            c.Response.Close();
        }
        // The program drops its posts without reading the answer.
        catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException) { }
    }

    /// <summary>The status page once logged in (it links back to itself); the login form before.</summary>
    static string LoginPage()
    {
        return m_bLoggedIn
            ? "<html><body>" + ADMIN + " logged in. Repeater SSID: " + (m_szSSID ?? "none") + " <a href=\"login.htm\">Refresh</a></body></html>\n"
            : "<html><body><form method=\"post\" action=\"login.cgi\">User <input name=\"username\"> Password <input type=\"password\" name=\"password\"> <input type=\"submit\" value=\"Send\"></form></body></html>\n";
    }

    static string Field(Dictionary<string, string> form, string name)
    {
        string v;
        return form.TryGetValue(name, out v) ? v : null;
    }

    static string Decode(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
}
