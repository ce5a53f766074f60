/*
 * Each Browser instance is one HTTP session whose CookieContainer carries the site's cookies from
 * request to request. Every Get or Post goes through Send, which stores the status, URL and body
 * of the latest response. Post does not build a form from scratch: it parses the current Page with
 * Fields, applies the caller's changes, and posts the result as multipart form data. A Post
 * therefore has to follow a Get or an earlier Post in the same session. Tag, Text and Field read
 * the same stored Page using regular expressions rather than an HTML parser.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;

namespace QUARARIX.Tests
{
    // A browser session against the running site (test.sh starts it): it keeps cookies, follows
    // redirects and posts a page's form back with the fields the page holds, as a browser does.
    public class Browser
    {
        /// <summary>
        /// Paths are appended directly to this base, so it must end with a slash. The QUARARIX_URL
        /// environment variable overrides the local default.
        /// </summary>
        public static readonly string Base = Environment.GetEnvironmentVariable("QUARARIX_URL") ?? "http://127.0.0.1:8480/";
        /// <summary>
        /// These are agent strings to pass to the constructor; a session created without one sends
        /// DESKTOP.
        /// </summary>
        public const string DESKTOP = "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 Chrome/120.0 Safari/537.36";
        public const string PDA = "Mozilla/4.0 (compatible; MSIE 6.0; Windows CE; IEMobile 7.11)";
        public const string PHONE = "Mozilla/5.0 (Linux; Android 13; Pixel 7) AppleWebKit/537.36 Chrome/120.0 Mobile Safari/537.36";

        // Form fields from name, value pairs.
        public static Dictionary<string, string> F(params string[] kv)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            // Later pairs overwrite earlier pairs with the same name. An odd count throws, because
            // kv[i + 1] runs past the end of the array.
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        /// <summary>
        /// The handler writes received cookies back into this container, so one Browser keeps one
        /// server session. Two Browser objects never share a session.
        /// </summary>
        public readonly CookieContainer Cookies = new CookieContainer();
        readonly HttpClient m_client;
        /// <summary>
        /// Url, Page and Status describe the most recent response only; Post and the readers below
        /// all start from Page.
        /// </summary>
        public string Url = "";
        public string Page = "";
        public HttpStatusCode Status;

        public Browser(string sAgent = DESKTOP, bool bRedirects = true)
        {
            // With bRedirects set to false, a redirect comes back as the response itself, so its
            // status and Location become visible to the test.
            m_client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = bRedirects });
            m_client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", sAgent);
            m_client.Timeout = TimeSpan.FromSeconds(90);
        }

        string Send(HttpRequestMessage req)
        {
            // Result blocks the calling thread until the response arrives; any failure is raised
            // wrapped in an AggregateException.
            HttpResponseMessage r = m_client.SendAsync(req).Result;
            Status = r.StatusCode;
            // When redirects are off, Url takes the Location target; otherwise it takes the final
            // request URI after redirects were followed.
            Url = (r.Headers.Location ?? r.RequestMessage.RequestUri).ToString();
            Page = r.Content.ReadAsStringAsync().Result;
            return Page;
        }

        public string Get(string sPath)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, Base + sPath));
        }

        // Posts the page's form with its fields, changed by extra; a value of null drops a field.
        // A button is clicked by adding its name, a link by __EVENTTARGET.
        public string Post(Dictionary<string, string> extra, string sPath = "quararix.aspx", string sFile = null, string sFileField = null)
        {
            // If Page is empty, no fields are found and only the non-null values in extra are
            // posted.
            Dictionary<string, string> f = Fields(Page);
            foreach (KeyValuePair<string, string> kv in extra)
            {
                if (kv.Value == null) f.Remove(kv.Key);
                else f[kv.Key] = kv.Value;
            }
            MultipartFormDataContent content = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> kv in f)
                content.Add(new StringContent(kv.Value), kv.Key);
            if (sFileField != null)                         // a file box with no file chosen posts an empty name
            {
                ByteArrayContent file = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(sFile ?? ""));
                // Without sFile, the file name is an empty quoted string and the body is empty.
                // With sFile, the file name is upload.txt and the body is the UTF-8 text of sFile.
                file.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + sFileField + "\"", FileName = sFile == null ? "\"\"" : "upload.txt" };
                content.Add(file);
            }
            return Send(new HttpRequestMessage(HttpMethod.Post, Base + sPath) { Content = content });
        }

        public string Click(string sTarget)
        {
            return Post(new Dictionary<string, string> { { "__EVENTTARGET", sTarget } });
        }

        public static Dictionary<string, string> Fields(string sPage)
        {
            Dictionary<string, string> f = new Dictionary<string, string>();
            // Only double-quoted attributes are read. An attribute written without a value, such
            // as a bare checked, is therefore not seen.
            foreach (Match m in Regex.Matches(sPage, "<input([^>]*)>"))
            {
                Dictionary<string, string> a = Attrs(m.Groups[1].Value);
                string sType = a.ContainsKey("type") ? a["type"] : "text";
                // Buttons and file boxes are never posted from the page, so a button is only
                // clicked when its name is passed in extra.
                if (!a.ContainsKey("name") || sType == "submit" || sType == "image" || sType == "file")
                    continue;
                if ((sType == "radio" || sType == "checkbox") && !a.ContainsKey("checked"))
                    continue;
                // A ticked checkbox that has no value attribute posts on, as a browser does.
                f[a["name"]] = a.ContainsKey("value") ? a["value"] : (sType == "checkbox" ? "on" : "");
            }
            foreach (Match m in Regex.Matches(sPage, "<select name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                // This only matches selected="selected" written directly before value. If no
                // option matches, the first option with a value is used, and a select with no
                // options adds no field.
                Match o = Regex.Match(m.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                if (!o.Success) o = Regex.Match(m.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
                if (o.Success) f[m.Groups[1].Value] = WebUtility.HtmlDecode(o.Groups[1].Value);
            }
            foreach (Match m in Regex.Matches(sPage, "<textarea[^>]* name=\"([^\"]+)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
                f[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
            return f;
        }

        static Dictionary<string, string> Attrs(string s)
        {
            Dictionary<string, string> a = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(s, "([\\w-]+)=\"([^\"]*)\""))
                a[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            return a;
        }

        // The tag of the element with this id, and the text right after it.
        public string Tag(string sId)
        {
            // This returns the first element whose id matches exactly, or null if there is none.
            Match m = Regex.Match(Page, "<[^>]* id=\"" + Regex.Escape(sId) + "\"[^>]*>");
            return m.Success ? m.Value : null;
        }

        public string Text(string sId)
        {
            // The text stops at the next tag, so an element whose content begins with a child tag
            // gives an empty string.
            Match m = Regex.Match(Page, "<[^>]* id=\"" + Regex.Escape(sId) + "\"[^>]*>([^<]*)");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        public string Field(string sName)
        {
            string v;
            // Page is parsed again on every call; a name that would not be posted gives null.
            return Fields(Page).TryGetValue(sName, out v) ? v : null;
        }
    }
}
