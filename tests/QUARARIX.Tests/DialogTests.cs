/*
 * Every test opens a new Browser and so gets its own session; it first loads quararix.aspx and
 * then posts back the forms the site returns. Checks read the rendered page through Tag, Text and
 * Field, or search the raw HTML where an element's text lies inside child tags. The tests depend
 * on the dialogs and answers the server side sends for this site, and each step relies on the page
 * left by the step before it.
 */
using System.Collections.Generic;
using Xunit;
using static QUARARIX.Tests.Browser;

namespace QUARARIX.Tests
{
    // Jobs 5, 6, 7, 10 and a missing dialog, over HTTP against the site and the stand-in.
    public class DialogTests
    {
        [Fact]
        public void StartDialogDrawsEveryControlKind()
        {
            Browser b = new Browser();
            string p = b.Get("quararix.aspx");

            Assert.Equal("QUARARIX", b.Text("KR10"));                                       // label
            Assert.Contains("font-family:Arial", b.Tag("KR10"));                           // font
            Assert.Contains("color:#0000A0", b.Tag("KR10"));                               // colour
            Assert.Contains("background-color:#f0f4fa", b.Tag("Body1"));                   // window
            Assert.Contains("href=\"SystemTools.aspx\"", p);                               // hyperlink
            Assert.Equal("Länkknapp", b.Text("A23"));                                      // link button
            Assert.Contains("<b>HTML-tagg</b>", p);                                        // HTML tag
            Assert.Contains("<i>Länktagg</i>", p);                                         // ... with the link marker
            Assert.Contains("type=\"text\"", b.Tag("KR12"));                               // edit
            Assert.StartsWith("<textarea", b.Tag("KR18"));                                 // multi-line
            Assert.Contains("type=\"password\"", b.Tag("KR17"));                           // password
            Assert.Contains("type=\"file\"", b.Tag("KR21"));                               // upload
            Assert.Contains("src=\"image/logo.gif\"", b.Tag("KR25"));                      // icon
            // The picture's caption sits inside child tags, so the test searches the HTML after
            // its id instead of calling Text.
            Assert.Contains("Bildknapp", p.Substring(p.IndexOf("id=\"PC26\"")));           // picture
            Assert.Contains("checked", b.Tag("KR27"));                                     // radio, state from the server
            Assert.Contains("type=\"checkbox\"", b.Tag("KR29"));                           // check box
            Assert.Contains("type=\"submit\"", b.Tag("KR13"));                             // web push button
            Assert.StartsWith("<button", b.Tag("KR14"));                                   // HTML push button
            Assert.Contains("value=\"261213\"", b.Tag("DP31"));                            // date picker
            Assert.Contains("image/datepick.gif", p);
            // The remaining page is decoded first, so the check passes whether the option text is
            // written literally or as character entities.
            Assert.Contains("Två", System.Net.WebUtility.HtmlDecode(p.Substring(p.IndexOf("id=\"KR32\""))));   // combo
            Assert.Contains("onchange", b.Tag("KR33"));                                    // drop-down with notify
            Assert.Equal("Päron", b.Text("34_1"));                                         // select list
            // This requires the select list's table to sit directly inside a cell with a colspan,
            // so that it spans the whole row.
            Assert.Matches("<td colspan=\"\\d+\"><table class=\"SelectList\"[^>]*>\\s*<tr>\\s*<td><a id=\"36_0\"", p);   // ... spanning its row
            Assert.Contains(">Anna<", p.Substring(p.IndexOf("id=\"LC80_LC80\"")));              // list control
            Assert.Contains("Detaljer", b.Text("40,2"));                                   // tab
            Assert.Contains("class=\"GroupBox\"", b.Tag("CONT50"));                        // group box ...
            Assert.Contains("I gruppen", p.Substring(p.IndexOf("id=\"CONT50\"")));         // ... holding its control
            Assert.Contains("class=\"buttonshad\"", p);                                    // frame
            Assert.Equal("I en låda", b.Text("KR71"));                                     // generic box
            Assert.DoesNotContain("Position:Absolute", p);                                 // flow layout

            // The same session loads a second dialog, whose controls carry absolute positions
            // given in pixels.
            b.Get("quararix.aspx?dlg=abspos.d");
            Assert.Contains("Position:Absolute;Top:60px;Left:180px", b.Tag("KR2"));
            Assert.Contains("type=\"file\"", b.Tag("KR6"));                               // a multi-line upload box
            Assert.Contains("Position:Absolute", b.Tag("KR6"));
        }

        [Fact]
        public void EventSendsTypedTextAndDrawsTheAnswer()
        {
            Browser b = new Browser();
            b.Get("quararix.aspx");
            // Passing KR13 with its caption makes the post act as a click on that push button, and
            // the typed KR12 value travels with it.
            string p = b.Post(F("KR12", "Anna", "KR13", "Hälsa"));

            Assert.Equal("Hej Anna!", b.Text("KR15"));
            Assert.Equal("KR12", b.Field("CtrlFocus"));
            // The multi-line box is posted back unchanged and should come back empty, which shows
            // that no stray line break was added on the round trip.
            Assert.Equal("", b.Field("KR18"));                                  // untouched multi-line box
            Assert.Contains("window.top.document.title = 'Hej Anna'", p);
            Assert.Contains("window.status='hälsad'", p);

            // This second post is built from the answer page, so the greeting in KR15 must survive
            // while other controls are hidden, disabled or emptied.
            b.Post(F("KR94", "Dölj"));
            Assert.DoesNotContain("HTML-tagg", b.Page);
            Assert.Contains("disabled", b.Tag("KR17"));
            Assert.Contains("title=\"hälsning\"", b.Tag("KR15"));
            Assert.DoesNotContain("Bildknapp", b.Page);                            // the picture's text emptied
            Assert.Equal("Hej Anna!", b.Text("KR15"));
        }

        [Fact]
        public void ChangeNotificationsSendTheNewValue()
        {
            Browser b = new Browser();
            b.Get("quararix.aspx");
            // __EVENTTARGET names the control that changed, and the accompanying field carries its
            // new value; for the radio button, the group Group1 is set to KR28.
            b.Post(F("__EVENTTARGET", "KR28", "Group1", "KR28"));
            Assert.Equal("Radio: Nej", b.Text("KR90"));
            b.Post(F("__EVENTTARGET", "KR29", "KR29", "on"));
            Assert.Equal("Nyhetsbrev: 1", b.Text("KR90"));
            b.Post(F("__EVENTTARGET", "KR33", "KR33", "Blå"));
            Assert.Equal("Färg: 2", b.Text("KR90"));
            b.Post(F("__EVENTTARGET", "KR42", "KR42", "Lund"));
            Assert.Equal("Stad: Lund", b.Text("KR90"));
            // In these expected answers, the number after the list or tab id (34_2, 40,2) is the
            // value reported back.
            b.Click("34_2");
            Assert.Equal("Frukt: 2", b.Text("KR90"));
            b.Click("PC26");
            Assert.Equal("Bildknapp: 1", b.Text("KR90"));
            // The picture button toggles, so a second click reports 0 again.
            b.Click("PC26");
            Assert.Equal("Bildknapp: 0", b.Text("KR90"));                   // released again
            b.Click("40,2");
            Assert.Equal("Flik: 2", b.Text("KR90"));
            Assert.Contains("tabsel", b.Tag("40,2"));
        }

        [Fact]
        public void LoadAnswerOpensAnotherDialog()
        {
            Browser b = new Browser();
            b.Get("quararix.aspx");
            // Redirects are followed, so Url is the address of the new dialog.
            b.Post(F("KR91", "Nästa dialog"));
            Assert.EndsWith("quararix.aspx?dlg=new", b.Url);
            Assert.Equal("Andra dialogen", b.Text("KR1"));
            b.Post(F("KR2", "Tillbaka"));
            Assert.Equal("QUARARIX", b.Text("KR10"));

            b.Post(F("KR92", "Nytt fönster"));
            // Instead of navigating, the answer stores the window size in the hidden NewDialog
            // field; the script then opens the window and clears that field.
            Assert.StartsWith("width=400,height=300,", b.Field("NewDialog"));
            Assert.Contains("nd.value = '';", b.Get("JScript1.js"));       // opened once, then cleared
            b.Get("quararix.aspx?dlg=new");
            Assert.Equal("Andra dialogen", b.Text("KR1"));
        }

        [Fact]
        public void MissingDialogShowsTheErrorPage()
        {
            Browser b = new Browser();
            b.Get("quararix.aspx");
            // The session is already running, so only the dialog request fails and the error page
            // offers a reconnect.
            b.Get("quararix.aspx?dlg=nosuch.d");
            Assert.Contains("Kunde ej starta nosuch.d", b.Text("Label2"));
            Assert.Contains("reconnect=1", b.Tag("ReLogin1"));
            Assert.Contains("target=\"_top\"", b.Tag("ReLogin1"));           // not inside frame M
        }
    }
}
