/*
 * Runs end-to-end jobs against quararix.aspx through the Browser helper: it posts fields and
 * button names, then reads labels, fields and tags out of the returned HTML. ListText flattens a
 * rendered table into one space-separated string so that rows can be matched as text. Several
 * tests depend on order within a session, because state set by one post (a selected row, a cookie,
 * a recording flag) is checked on the next request. The log, PDA and phone tests wrap their work
 * in Site.WithSettings, so the sessions they start read a changed settings.ini.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using Xunit;
using static QUARARIX.Tests.Browser;

namespace QUARARIX.Tests
{
    // Jobs 8, 15-19 and 22-25: lists, saved fields, partial updates, broadcast, debug, system
    // tools, stale pages, the session log and the PDA and phone modes.
    public class JobTests
    {
        /// <summary>
        /// Cuts the page from the element with id sId to the first following &lt;/table&gt;,
        /// replaces every tag with a space, decodes entities and collapses whitespace, so a row
        /// reads like Anna 120 Lund. A missing id or table end throws, because IndexOf gives -1 and
        /// Substring rejects it.
        /// </summary>
        static string ListText(Browser b, string sId)
        {
            string p = b.Page.Substring(b.Page.IndexOf("id=\"" + sId + "\""));
            string sCells = System.Text.RegularExpressions.Regex.Replace(p.Substring(0, p.IndexOf("</table>")), "<[^>]+>", " ");
            return System.Text.RegularExpressions.Regex.Replace(WebUtility.HtmlDecode(sCells), "\\s+", " ");
        }

        [Fact]
        public void ListControlPagesSumsAndSelectsRows()
        {
            Browser b = new Browser();
            b.Get("quararix.aspx");
            // The Listor button opens the dialog holding the paged list LC10, the long list LC50,
            // the selectable list LC20 and the input fields checked in the next test.
            b.Post(F("KR96", "Listor"));
            string s = ListText(b, "LC10_LC10");
            Assert.Contains("Namn Belopp Ort", s);
            Assert.DoesNotContain("Nr", s);                         // hidden column
            Assert.Contains("Anna 120 Lund", s);
            Assert.DoesNotContain("Eva", s);                        // 4 rows a page
            // The sum is rendered with two decimals in its own ListControl-sum cell.
            Assert.Contains("class=\"ListControl-sum\">660.00<", b.Page);
            // Paging is driven three ways: a clicked page link, an image-button post that carries
            // .x and .y coordinates, and a second link. The last two both show Ida's row.
            b.Click("LC10$P10_2");
            Assert.Contains("Eva 200 Visby", ListText(b, "LC10_LC10"));
            b.Post(F("LC10$N10_3.x", "1", "LC10$N10_3.y", "1"));
            Assert.Contains("Ida 90 Borås", ListText(b, "LC10_LC10"));
            b.Click("LC10$Y10_3");
            Assert.Contains("Ida 90 Borås", ListText(b, "LC10_LC10"));

            Assert.Contains("class=\"ListControl-sum\">1015.00<", b.Page);     // 1,000 and fifteen 1
            Assert.NotNull(b.Tag("LC50_Y50_16"));                               // the last of 16 pages
            // Jumping to page 5 changes the page caption but, as checked next, not the start of
            // the page-link numbering.
            b.Click("LC50$P50_5");
            Assert.Contains("Sid 5 av 16", ListText(b, "LC50_LC50"));
            Assert.Equal("1", b.Text("LC50_P50_1"));                            // the links still start at 1

            // The List field carries the selection as control=row. The server echoes it back in
            // that field and paints the chosen row in the highlight colour, which the regex checks
            // on David's row.
            b.Post(F("List", "10=4", "KR31", "Visa val"));      // the last row of page 1
            Assert.Equal("Markerad rad: 4", b.Text("KR30"));
            Assert.Equal("10=4", b.Field("List"));
            Assert.Matches("background-color:#000080;\">\\s*<td[^>]*>David<", b.Page);
            // Clicking the cell link C20_3_0 selects row 3 through a postback instead of the List
            // field, and KR30 reports it with different wording.
            b.Click("LC20$C20_3_0");
            Assert.Equal("Vald rad: 3", b.Text("KR30"));
            // KR32 replaces the rows of LC10, so Kim appears in the rendered table.
            b.Post(F("KR32", "Nya rader"));
            Assert.Contains("Kim 1 Mora", ListText(b, "LC10_LC10"));
        }

        [Fact]
        public void InputTypesComeFromTheServerState()
        {
            Browser b = new Browser();
            b.Get("quararix.aspx");
            b.Post(F("KR96", "Listor"));
            // KR41 gets both a 6-character limit and the OnlyNumeric handler, KR43 gets the
            // editupper class, and KR45 gets a 10-character limit, all from control state the
            // server sent.
            Assert.Contains("maxlength=\"6\"", b.Tag("KR41"));
            Assert.Contains("OnlyNumeric(this)", b.Tag("KR41"));
            Assert.Contains("class=\"editupper\"", b.Tag("KR43"));
            Assert.Contains("maxlength=\"10\"", b.Tag("KR45"));
        }

        [Fact]
        public void SavedFieldsAreFilledInOnTheNextVisit()
        {
            Browser b = new Browser();
            b.Get("quararix.aspx");
            b.Get("quararix.aspx?dlg=htlogin.d");
            // Both remember boxes are ticked, so the login saves user id, store and password in
            // cookies for the next visit.
            b.Post(F("KR10001", "kalle", "KR10002", "hemligt", "KR10020", "on", "KR10021", "on", "KR10003", "Lager", "KR6", "Logga in"));
            Assert.Equal("Inloggad: kalle (Lager)", b.Text("KR2"));

            Browser next = new Browser();
            // Copying every cookie except the ASP.NET session cookie gives the new browser a new
            // server session that still holds the saved-field cookies.
            foreach (Cookie c in b.Cookies.GetCookies(new System.Uri(Browser.Base)))
                if (c.Name != "ASP.NET_SessionId") next.Cookies.Add(c);
            next.Get("quararix.aspx");
            next.Get("quararix.aspx?dlg=htlogin.d");
            Assert.Contains("value=\"kalle\"", next.Tag("KR10001"));
            Assert.Contains("value=\"Lager\"", next.Tag("KR10003"));
            Assert.Contains("checked", next.Tag("KR10020"));
            // The password comes back into the field, yet the htlogin10002 cookie that carries it
            // must not contain it as plain text.
            Assert.Contains("value=\"hemligt\"", next.Tag("KR10002"));
            Assert.DoesNotContain("hemligt", b.Cookies.GetCookies(new System.Uri(Browser.Base))["htlogin10002"].Value);
            next.Post(F("KR6", "Logga in"));
            Assert.Equal("Inloggad: kalle (Lager)", next.Text("KR2"));      // restored fields reached the server

            // Posting null for the boxes unticks them. The next post sends an empty KR10001, and
            // the label shows it arrived empty rather than being replaced by a saved value.
            b.Post(F("KR10001", "bo", "KR10020", null, "KR10021", null, "KR6", "Logga in"));      // remember boxes unticked
            b.Post(F("KR10001", "", "KR6", "Logga in"));
            Assert.Equal("Inloggad:  (Lager)", b.Text("KR2"));      // the emptied user id reached the server
        }

        [Fact]
        public void PartialUpdatesSendTheDeviceEvent()
        {
            Browser b = new Browser();
            b.Get("quararix.aspx");
            // DlgId names the open dialog in the comma-separated update data. The ajax request
            // returns the update as plain text instead of a page, and the same data posted in
            // PDAValue comes back in that field.
            string sDlg = b.Field("DlgId");
            Assert.Equal("KR90|0|Enhet: hallå", b.Get("quararix.aspx?ajax=true&ajaxdata=" + sDlg + ",7,hall%C3%A5"));
            b.Get("quararix.aspx");
            b.Post(F("PDAValue", sDlg + ",7,från pda"));
            Assert.Equal("KR90|0|Enhet: från pda", b.Field("PDAValue"));
        }

        [Fact]
        public void BroadcastSendsItsData()
        {
            Browser b = new Browser();
            b.Get("quararix.aspx");
            // br splits its data at |, and the dialog receives the parts joined by a tab.
            b.Get("quararix.aspx?dlg=aspmain.d&br=nytt|meddelande");
            Assert.Equal("Broadcast: nytt\tmeddelande", b.Text("KR90"));
        }

        [Fact]
        public void DebugRecordLinksSendTheGenericFlagsEvent()
        {
            Browser b = new Browser();
            b.Get("quararix.aspx");
            // The record links are missing without debug=1 and present with it.
            Assert.Null(b.Tag("StartRecord"));
            b.Get("quararix.aspx?debug=1");
            Assert.Equal("Start record", b.Text("StartRecord"));
            // Posting the link name as __EVENTTARGET fires it like a click. The flag change shows
            // in KR90 on the following page load: 1 after start and 0 after stop.
            b.Post(F("__EVENTTARGET", "StartRecord"), "quararix.aspx?debug=1");
            b.Get("quararix.aspx?debug=1");
            Assert.Equal("Generiska flaggor: 1", b.Text("KR90"));
            b.Post(F("__EVENTTARGET", "StopRecord"), "quararix.aspx?debug=1");
            b.Get("quararix.aspx?debug=1");
            Assert.Equal("Generiska flaggor: 0", b.Text("KR90"));
        }

        [Fact]
        public void SystemToolsSendCommand1127OnAndOff()
        {
            Browser b = new Browser();
            b.Get("quararix.aspx");
            // SystemTools.aspx sets the same generic flags from a separate page: LinkButton1 turns
            // them on and LinkButton2 off, and the result is read back through quararix.aspx in
            // the same session.
            b.Get("SystemTools.aspx");
            b.Post(F("__EVENTTARGET", "LinkButton1"), "SystemTools.aspx");
            b.Get("quararix.aspx");
            Assert.Equal("Generiska flaggor: 1", b.Text("KR90"));
            b.Get("SystemTools.aspx");
            b.Post(F("__EVENTTARGET", "LinkButton2"), "SystemTools.aspx");
            b.Get("quararix.aspx");
            Assert.Equal("Generiska flaggor: 0", b.Text("KR90"));
        }

        [Fact]
        public void PostFromAnOldCopyOfThePageSendsNoEvent()
        {
            Browser b = new Browser();
            b.Get("quararix.aspx");
            string sOld = b.Page;
            b.Post(F("KR12", "Anna", "KR13", "Hälsa"));
            Assert.Equal("Hej Anna!", b.Text("KR15"));
            Assert.Null(b.Tag("InvalidPage"));
            // The next post is built from the saved copy, so it carries that copy's page state.
            // The server flags InvalidPage, and the greeting still names Anna because Bo's event
            // was not run.
            b.Page = sOld;                                  // browser Back
            b.Post(F("KR12", "Bo", "KR13", "Hälsa"));
            Assert.NotNull(b.Tag("InvalidPage"));
            Assert.Equal("Hej Anna!", b.Text("KR15"));
        }

        [Fact]
        public void SessionReadsSettingsAndLogs()
        {
            // A free port number makes the log folder name unique for this run.
            string sLogDir = "/tmp/quararix-log-" + Site.FreePort();
            Site.WithSettings(s => s + "logdir=" + sLogDir + "\n", () =>
            {
                Browser b = new Browser();
                b.Get("quararix.aspx");
                // The non-numeric ctrl makes the server throw. That gives a 500, and the exception
                // text reaches kraspr.txt through Application_Error.
                b.Get("quararix.aspx?link_click=true&ctrl=abc");
                Assert.Equal(HttpStatusCode.InternalServerError, b.Status);
                // An unknown dialog writes its start failure into kraspr.txt.
                b.Get("quararix.aspx?dlg=nosuch.d");
            });
            // quararix.txt receives the FENMERO address and the started dialog; kraspr.txt
            // receives the errors. The folder is deleted at the end.
            string sLog = File.ReadAllText(Path.Combine(sLogDir, "quararix.txt"));
            Assert.Contains("FENMERO address:127.0.0.1:5000", sLog);
            Assert.Contains("Start: aspmain.d", sLog);
            string sErr = File.ReadAllText(Path.Combine(sLogDir, "kraspr.txt"));
            Assert.Contains("Kunde ej starta nosuch.d", sErr);
            Assert.Contains("Input string was not in a correct format.", sErr);     // Application_Error
            Directory.Delete(sLogDir, true);
        }

        [Fact]
        public void PdaModeUsesThePdaDialogAndLook()
        {
            // PDA mode is reached two ways, by a PDA user agent or by devtype=1 in settings.ini
            // with a desktop agent, and both must render the same look.
            Browser pda = new Browser(PDA);
            pda.Get("quararix.aspx");
            AssertPda(pda);

            Site.WithSettings(s => s + "devtype=1\n", () =>
            {
                Browser b = new Browser();
                b.Get("quararix.aspx");
                AssertPda(b);
            });
        }

        static void AssertPda(Browser b)
        {
            // The PDA look uses css/menu.css, shows DP2 as a six-digit value without the
            // date-picker image, and uses the gofirst image.
            Assert.Equal("QUARARIX för handdator", b.Text("KR1"));
            Assert.Contains("href=\"css/menu.css\"", b.Page);
            Assert.Contains("value=\"261213\"", b.Tag("DP2"));
            Assert.DoesNotContain("datepick.gif", b.Page);
            Assert.Contains("image/gofirst.gif", b.Page);
        }

        [Fact]
        public void PhoneModeStartsTheLoginDialogWithItsParameters()
        {
            Site.WithSettings(s => s + "devtype=2\n", () =>
            {
                Browser b = new Browser(PHONE);
                // LOGIN, PASSWD and START from the query reach the login dialog as its start
                // parameters, and phonewidth sets the width of the layout table.
                b.Get("quararix.aspx?LOGIN=kalle&PASSWD=x&START=meny&phonewidth=280");
                Assert.Equal("Start: kalle x meny", b.Text("KR2"));
                Assert.Contains("href=\"css/menuphone.css\"", b.Page);
                Assert.Contains("src='JScriptPhone.js'", b.Page);
                Assert.Contains("<table cellspacing=\"1\" cellpadding=\"0\" style=\"width:280px;\">", b.Page);
                // In phone mode a link control becomes a plain GET link carrying link_click and
                // ctrl, which the next request follows.
                Assert.Contains("<a href='quararix.aspx?dlg=htlogin.d&link_click=true&ctrl=7'>Meny</a>", b.Page);
                b.Get("quararix.aspx?dlg=htlogin.d&link_click=true&ctrl=7");
                Assert.Equal("Meny vald", b.Text("KR2"));
                // On a phone the menu list shows all its rows on one page, with no paging caption.
                Assert.Contains("Order 3 Lager 7 Kunder 12 Rapporter 1", ListText(b, "LC8_LC8"));  // all rows
                Assert.DoesNotContain("Sid 1", b.Page);                                            // no paging
                b.Click("LC8$C8_3_0");
                Assert.Equal("Rad 3", b.Text("KR2"));

                Browser l = new Browser(PHONE);
                l.Get("quararix.aspx");
                l.Get("quararix.aspx?dlg=checklist.d&phone=true");             // the selected row 4 is on page 2
                // The tick is posted together with Spara and must stay on row 4's own item. KR22
                // then moves to page 1, and saving there must keep the list intact, Äpple
                // included.
                l.Post(F("LC20$X20_4_2", "on", "KR21", "Spara"));
                Assert.Contains("checked", l.Tag("LC20_X20_4_2"));             // the ticked row's own item
                l.Post(F("KR22", "Sida 1"));
                l.Post(F("KR21", "Spara"));                                    // with the header row on the page
                Assert.Contains("Äpple", ListText(l, "LC20_LC20"));
                b.Get("quararix.aspx?dlg=nosuch.d&phone=true");
                // After an error in phone mode the re-login link goes to DefPhone.aspx, which
                // restarts the session at htlogin.d with an empty start line.
                Assert.Contains("DefPhone.aspx?reconnect=1", b.Tag("ReLogin1"));
                b.Get("DefPhone.aspx?reconnect=1");
                Assert.Equal("Start:", b.Text("KR2").Trim());      // a new session starts htlogin.d again

                Browser w = new Browser(PHONE);
                w.Get("quararix.aspx");
                // Without phonewidth the width comes from devices.xml. KR9 and KR11 change the
                // width and text size, and the following post redraws the page with 320px and the
                // menuphone4 style sheet.
                Assert.Contains("style=\"width:360px;\"", w.Page);         // devices.xml, not 240
                w.Post(F("KR9", "Bredd 320"));
                w.Post(F("KR11", "Stor text"));
                w.Post(F());
                Assert.Contains("style=\"width:320px;\"", w.Page);
                Assert.Contains("href=\"css/menuphone4.css\"", w.Page);
            });
        }
    }
}
