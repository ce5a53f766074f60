/*
 * Opens the tools.d dialog through Tools and drives server-to-browser calls. A button makes the
 * server put a request into a hidden field such as Alert, Frames, Cmd or Timer, and the test
 * answers by posting that field back. Click builds the form data for one button plus extra name
 * and value pairs. The file test relies on session end removing that session's own files. The
 * error test points settings.ini at an unused port, a resetting listener and a service-message
 * server to reach each error page.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace QUARARIX.Tests
{
    // Jobs 9, 11-14, 20 and 21: the server calls the browser side during an event (tools.d).
    public class ServerCallTests
    {
        /// <summary>
        /// Starts a session and presses KR95 to open the tools dialog. The title check stops the
        /// calling test early if it landed elsewhere.
        /// </summary>
        static Browser Tools()
        {
            Browser b = new Browser();
            b.Get("quararix.aspx");
            b.Post(Click("KR95"));
            Assert.Equal("Serveranrop", b.Text("KR1"));
            return b;
        }

        static Dictionary<string, string> Click(string sButton, params string[] kv)
        {
            // The button gets the value x. kv is read as name and value pairs, so an odd count
            // makes kv[i + 1] throw, and a repeated name overwrites the earlier value.
            Dictionary<string, string> d = new Dictionary<string, string> { { sButton, "x" } };
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        [Fact]
        public void MessageBoxAnswerReachesTheServer()
        {
            Browser yes = Tools();
            yes.Post(Click("KR10"));
            // The question arrives in Alert. Posting 1 or 0 back answers it, and the server
            // empties the field afterwards.
            Assert.Equal("?Vill du fortsätta?", yes.Field("Alert"));
            yes.Post(new Dictionary<string, string> { { "Alert", "1" } });
            Assert.Equal("Svar: yes", yes.Text("KR2"));
            Assert.Equal("Du fortsatte", yes.Text("KR1"));
            Assert.Equal("", yes.Field("Alert"));

            Browser no = Tools();
            no.Post(Click("KR10"));
            no.Post(new Dictionary<string, string> { { "Alert", "0" } });
            Assert.Equal("Svar: no", no.Text("KR2"));
            // Answering no leaves the title as it was.
            Assert.Equal("Serveranrop", no.Text("KR1"));
        }

        [Fact]
        public void FramesAreLaidOutAndTheFrameCommandRuns()
        {
            Browser b = Tools();
            b.Post(Click("KR11"));
            // Frames holds one entry per frame, separated by |, each entry being a letter, a
            // number and the page URL.
            Assert.Equal("T,60,quararix.aspx?dlg=frametop.d|L,150,quararix.aspx?dlg=second.d", b.Field("Frames"));
            b.Post(Click("KR12"));
            Assert.Equal("L,quararix.aspx?dlg=abspos.d", b.Field("Cmd"));
            // Answering the Cmd request with CmdArgs runs the frame command on the server.
            b.Post(new Dictionary<string, string> { { "CmdArgs", "F1" } });
            Assert.Equal("Ramkommando 1 kördes", b.Text("KR2"));
        }

        [Fact]
        public void TimerEventRunsUntilTheTimerIsCleared()
        {
            Browser b = Tools();
            b.Post(Click("KR13"));
            // The timer request stays in Timer after each elapsed post, so KR8 keeps counting
            // until KR14 clears it.
            Assert.Equal("S,1000", b.Field("Timer"));
            b.Post(new Dictionary<string, string> { { "TimerElapsed", "1" } });
            b.Post(new Dictionary<string, string> { { "TimerElapsed", "1" } });
            Assert.Equal("2", b.Text("KR8"));
            Assert.Equal("S,1000", b.Field("Timer"));
            b.Post(Click("KR14"));
            Assert.Equal("", b.Field("Timer"));
        }

        [Fact]
        public void ServerAsksTheBrowserSideForParameters()
        {
            Browser b = Tools();
            // The size field and KR4, posted with the button, are the browser-side answers the
            // server asks for. KR8 gets a dotted IPv4 client address and KR3 gets the dialog name.
            b.Post(Click("KR15", "size", "800,600", "KR4", "hej"));
            Assert.Equal("800,600", b.Text("KR2"));
            Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", b.Text("KR8"));
            Assert.Equal("tools.d", b.Text("KR3"));
            Assert.Equal("hej", b.Text("KR5"));
            b.Post(Click("KR16"));
            // KR16 answers 300 and leaves the font as it was.
            Assert.Equal("300", b.Text("KR2"));
            Assert.DoesNotContain("font-size:12pt", b.Page);
            b.Post(Click("KR17"));
            b.Post(new Dictionary<string, string>());         // drawn with the new size from now on
            Assert.Contains("font-size:12pt", b.Tag("KR2"));
        }

        [Fact]
        public void FilesAreWrittenReadUploadedAndRemovedAtSessionEnd()
        {
            // ut.txt is written under tmp by this session. It must survive another session's
            // shutdown but not this session's own.
            string sOut = Path.Combine(Site.Root, "tmp", "ut.txt");
            Browser b = Tools();
            b.Post(Click("KR18", "KR4", "rad ett"));
            Assert.Equal("rad ett", File.ReadAllText(sOut));
            Tools().Post(Click("KR21"));                    // another session ends: the file is not its own
            Assert.True(File.Exists(sOut));
            // The extra arguments upload content through the KR6 file input. The server reports
            // the saved path, whose backslashes are turned into slashes before the check.
            b.Post(Click("KR20"), "quararix.aspx", "uppladdat", "KR6");
            string sSaved = b.Text("KR2").Substring("Sparad: ".Length).Replace('\\', '/');
            Assert.EndsWith("doc/upload.txt", sSaved);
            Assert.Equal("uppladdat", File.ReadAllText(Path.Combine(Site.Root, "doc", "upload.txt")));
            Browser web = new Browser();
            web.Get("doc/upload.txt");
            Assert.Equal(HttpStatusCode.Forbidden, web.Status);                    // uploads are not served
            // With no file chosen, KR19 reads the earlier ut.txt text back into KR2.
            b.Post(Click("KR19"), "quararix.aspx", null, "KR6");       // no file chosen this time
            Assert.Equal("rad ett", b.Text("KR2"));

            // KR21 ends this session, which removes the file it wrote.
            b.Post(Click("KR21"));
            Assert.False(File.Exists(sOut));
        }

        [Fact]
        public void ShutDownEndsTheSession()
        {
            Browser quit = Tools();
            // KR24 makes the application quit, which reaches the page as a QUIT command.
            quit.Post(Click("KR24"));
            Assert.Equal("QUIT", quit.Field("Cmd"));        // the application quit: the page ends

            Browser b = Tools();
            // The session id is kept so that its disconnect line can be found in quararix.txt
            // after KR21 ends the session.
            string sId = b.Cookies.GetCookies(new System.Uri(Browser.Base))["ASP.NET_SessionId"].Value;
            b.Post(Click("KR21"));
            b.Get("quararix.aspx");
            Assert.Equal("QUARARIX", b.Text("KR10"));      // a new session starts with the start dialog
            Assert.Contains("Disconnect Session ID: " + sId, File.ReadAllText(Path.Combine(Site.Root, "quararix.txt")));
        }

        [Fact]
        public void ErrorsShowTheirTextOnTheErrorPage()
        {
            Browser b = Tools();
            b.Post(Click("KR22"));
            // The regex drops everything from the first tag on, leaving the error text with its
            // trailing space.
            Assert.Equal("Systemfel 12/34/56 har uppstått på servern ", Regex.Replace(b.Text("Label2"), "<.*", ""));
            Assert.Contains("Default.aspx?reconnect=1", b.Tag("ReLogin1"));

            b = Tools();
            b.Post(Click("KR23"));
            Assert.Equal("Databasen svarar inte", b.Text("Label2"));

            // Pointing the port at an unused one gives the message that the FENMERO service is not
            // started.
            Site.WithSettings(s => s.Replace("port=5000", "port=" + Site.FreePort()), () =>
            {
                Browser down = new Browser();
                down.Get("quararix.aspx");
                Assert.StartsWith("Kontrollera att FENMERO-tjänsten är startad", down.Text("Label2"));
            });

            // The listener accepts, waits until at least 10 request bytes have arrived, then
            // closes with a zero timeout, which resets the connection instead of answering.
            TcpListener reset = new TcpListener(IPAddress.Loopback, 0);     // resets the connection instead of answering
            reset.Start();
            Task.Run(() =>
            {
                Socket c = reset.AcceptSocket();
                while (c.Available < 10) System.Threading.Thread.Sleep(10);
                c.Close(0);
                reset.Stop();
            });
            Site.WithSettings(s => s.Replace("port=5000", "port=" + ((IPEndPoint)reset.LocalEndpoint).Port), () =>
            {
                Browser cut = new Browser();
                cut.Get("quararix.aspx");
                Assert.StartsWith("Kunde läsas data från", cut.Text("Label2"));
            });

            int nPort = Site.FreePort();
            // A separate server on its own port answers with a service message, which the page
            // shows with that server's address. Kill in finally stops the process even when an
            // assertion fails.
            using (System.Diagnostics.Process p = Site.StartFenmero(nPort, "--service \"Underhåll till 12.00\""))
            {
                try
                {
                    Site.WithSettings(s => s.Replace("port=5000", "port=" + nPort), () =>
                    {
                        Browser service = new Browser();
                        service.Get("quararix.aspx");
                        Assert.Contains("Servicemeddelande från '127.0.0.1:" + nPort + "'.", service.Page);
                        Assert.Contains("Underhåll till 12.00", service.Page);
                    });
                }
                finally { p.Kill(); }
            }
        }
    }
}
