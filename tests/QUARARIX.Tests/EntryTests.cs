/*
 * Requests the entry pages with a desktop, PDA or phone user agent and checks which page comes
 * back or where the redirect lands. The reconnect test first builds server state with a greeting
 * post, then checks that the state is gone after the redirect.
 */
using System.Net;
using Xunit;
using static QUARARIX.Tests.Browser;

namespace QUARARIX.Tests
{
    // Jobs 1-4: the entry pages pick the page or the start address from the user agent.
    public class EntryTests
    {
        [Fact]
        public void DefaultServesTheFramesetOnAPcAndThePdaPageOnAPda()
        {
            // A desktop agent gets the frameset whose M frame loads quararix.aspx, while a PDA
            // gets a page that points at quararix.aspx by URL instead of a frame.
            Browser b = new Browser(Browser.DESKTOP, false);
            b.Get("default.aspx");
            Assert.Equal(HttpStatusCode.OK, b.Status);
            Assert.Contains("<frame name=\"M\" src=\"quararix.aspx\">", b.Page);

            Browser pda = new Browser(PDA, false);
            pda.Get("default.aspx");
            Assert.Contains("url=quararix.aspx", pda.Page);
        }

        [Fact]
        public void ReconnectRestartsTheSessionForEachDevice()
        {
            Browser b = new Browser(Browser.DESKTOP, false);
            b.Get("quararix.aspx");
            // The greeting in KR15 is server session state, so it serves as a marker for whether
            // the same session survives the reconnect.
            b.Post(new System.Collections.Generic.Dictionary<string, string> { { "KR12", "Anna" }, { "KR13", "Hälsa" } });
            Assert.Equal("Hej Anna!", b.Text("KR15"));
            // Reconnect answers with a 302 back to default.aspx, and the empty KR15 afterwards
            // shows the old session was dropped, not merely redirected.
            b.Get("default.aspx?reconnect=1");
            Assert.Equal(HttpStatusCode.Found, b.Status);
            Assert.EndsWith("/default.aspx", b.Url);
            b.Get("quararix.aspx");
            Assert.Equal("", b.Text("KR15"));       // a new server session

            // The reconnect target differs by device: the PDA lands on the asppda.d dialog, and
            // the phone, entering through defphone.aspx, lands on htlogin.d.
            Browser pda = new Browser(PDA, false);
            pda.Get("default.aspx?reconnect=1");
            Assert.EndsWith("/quararix.aspx?dlg=asppda.d", pda.Url);

            Browser phone = new Browser(PHONE, false);
            phone.Get("defphone.aspx?reconnect=1");
            Assert.EndsWith("/quararix.aspx?dlg=htlogin.d", phone.Url);
        }

        [Fact]
        public void PdaEntryShowsTheLookPageOnAPcAndStartsTheDialogOnAPda()
        {
            Browser b = new Browser(Browser.DESKTOP, false);
            // On a desktop the PDA entry is a description page, and lng picks its language.
            Assert.Contains("handdator", b.Get("defpda.aspx"));
            Assert.DoesNotContain("<iframe", b.Page);          // no PC session in a frame
            Assert.Contains("handheld", b.Get("defpda.aspx?lng=en"));

            Browser pda = new Browser(PDA, false);
            // On a PDA, dlg, lng and debug are passed on to quararix.aspx. debug=yes is turned
            // into debug=1, and with no parameters the device is sent to the static pda.htm page.
            pda.Get("defpda.aspx?dlg=asppda.d&lng=en&debug=1");
            Assert.EndsWith("/quararix.aspx?dlg=asppda.d&lng=en&debug=1", pda.Url);
            pda.Get("defpda.aspx?debug=yes");
            Assert.EndsWith("/quararix.aspx?debug=1", pda.Url);
            pda.Get("defpda.aspx");
            Assert.EndsWith("/pda.htm", pda.Url);
        }

        [Fact]
        public void PhoneEntryShowsTheLookPageOnAPcAndStartsTheDialogOnAPhone()
        {
            Browser b = new Browser(Browser.DESKTOP, false);
            Assert.Contains("mobiltelefoner", b.Get("defphone.aspx"));
            Assert.DoesNotContain("<iframe", b.Page);          // no PC session in a frame
            // tablet=1 switches the description to the tablet wording.
            Assert.Contains("surfplattor", b.Get("defphone.aspx?tablet=1"));

            Browser phone = new Browser(PHONE, false);
            // A phone with a dlg parameter starts that dialog; without one it falls back to the
            // htlogin.d login dialog, as it does after a reconnect.
            phone.Get("defphone.aspx?dlg=second.d");
            Assert.EndsWith("/quararix.aspx?dlg=second.d", phone.Url);
            phone.Get("defphone.aspx");
            Assert.EndsWith("/quararix.aspx?dlg=htlogin.d", phone.Url);
        }
    }
}
