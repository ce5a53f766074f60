using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace QUARARIX.Tests
{
    // The site's folder (test.sh gives it), its settings.ini for new sessions and extra stand-ins.
    public static class Site
    {
        public static readonly string Root = Environment.GetEnvironmentVariable("QUARARIX_SITE")
            ?? Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src/QUARARIX"));

        // Runs body with settings.ini changed for the sessions it starts.
        public static void WithSettings(Func<string, string> change, Action body)
        {
            string sFile = Path.Combine(Root, "settings.ini");
            string sOld = File.ReadAllText(sFile);
            File.WriteAllText(sFile, change(sOld));
            try { body(); }
            finally { File.WriteAllText(sFile, sOld); }
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int n = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return n;
        }

        // Another FENMERO stand-in, on its own port.
        public static Process StartFenmero(int nPort, string sExtra)
        {
            string sStubs = Path.Combine(Root, "..", "..", "stubs");
            Process p = Process.Start(new ProcessStartInfo("mono",
                "\"" + Path.Combine(sStubs, "FenmeroServer", "bin", "FenmeroServer.exe") + "\" " + nPort + " \"" + Path.Combine(sStubs, "dialogs") + "\" " + sExtra)
                { UseShellExecute = false, RedirectStandardOutput = true });
            p.StandardOutput.ReadLine();        // listening
            return p;
        }
    }
}
