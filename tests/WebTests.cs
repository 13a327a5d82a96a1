/*
 * Drives the running site over HTTP as a browser would: registering, signing in, adding SQL Server
 * instances, editing job, query and database-info feeds, and fetching the RSS they produce. The
 * nested Browser keeps cookies and the last page; each Post resends the hidden inputs scraped from
 * that page plus the given name/value pairs, so it must follow a Get or Post of the page whose
 * form it submits. Register, AddServer and WithServer build on one another to give a signed-in
 * browser with one server, with user and server ids scraped from links in the returned pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

// The site's pages over HTTP, on http://127.0.0.1:8080/ where scripts/test.sh starts the site.
public class WebTests
{
    /// <summary>
    /// ASP.NET prefix for controls inside the master page's main content placeholder; fields
    /// outside it, such as cmbAuthType and txtLogin, are posted bare.
    /// </summary>
    const string M = "ctl00$cphMain$";

    // A browser: cookies, redirects, and forms posted with their hidden fields
    class Browser
    {
        /// <summary>
        /// The cookie container keeps the sign-in cookie across requests, and the handler follows
        /// redirects by default, so responses are the final page.
        /// </summary>
        readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromMinutes(3) };
        /// <summary>
        /// Replaced after every response, so relative paths resolve against the page last loaded.
        /// </summary>
        public Uri Url = new Uri("http://127.0.0.1:8080/");
        public string Page, UserId, ServerId;

        public string Get(string path)
        {
            return Read(client.GetAsync(new Uri(Url, path)).Result);
        }

        public string Post(string action, params string[] fields)
        {
            // The regex only picks up hidden inputs written as type, then name, then value; values
            // are HTML-decoded because the page escapes them, and a repeated name makes
            // ToDictionary throw.
            Dictionary<string, string> values = Regex.Matches(Page, "<input type=\"hidden\" name=\"([^\"]*)\"[^>]*value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            // Arguments come in name/value pairs that override scraped fields of the same name,
            // e.g. ("txtUsername", "bob") sets values["txtUsername"] to "bob"; an odd count throws
            // on the last name.
            for (int i = 0; i < fields.Length; i += 2)
                values[fields[i]] = fields[i + 1];
            // With a null action the post goes to the current form's action attribute, decoded by
            // Find and resolved against Url.
            return Read(client.PostAsync(new Uri(Url, action ?? Find("<form [^>]*action=\"([^\"]*)\"")), new FormUrlEncodedContent(values)).Result);
        }

        string Read(HttpResponseMessage response)
        {
            // Redirects are already followed, so any final status other than 200 fails the test.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // After redirects this is the final address, which the tests inspect to see where a
            // step landed.
            Url = response.RequestMessage.RequestUri;
            return Page = response.Content.ReadAsStringAsync().Result;
        }

        public string Find(string pattern)
        {
            // Returns the decoded first group of the first match, or an empty string when nothing
            // matches.
            return WebUtility.HtmlDecode(Regex.Match(Page, pattern).Groups[1].Value);
        }

        public string[] FeedLinks(string kind)
        {
            // The kind is spliced into the regex, so "(jobs|history)" matches both; the pattern
            // expects links written as href = '...' in single quotes, and Distinct collapses
            // repeated links.
            return Regex.Matches(Page, "<a href = '([^']*feed=" + kind + "[^']*)'").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).Distinct().ToArray();
        }
    }

    static Browser Register(string name)
    {
        Browser browser = new Browser();
        // The form is loaded first so Post has its hidden fields and action.
        browser.Get("UserAdminNew.aspx");
        browser.Post(null, "txtUsername", name, "txtFullName", "Full " + name, "txtPassword", "pw", "txtPassConfirm", "pw", "btnNewUser", "Register");
        browser.UserId = browser.Find("userid=([0-9a-f-]+)");
        return browser;
    }

    static string AddServer(Browser browser, string instance, string login, string password)
    {
        return browser.Post(null, M + "txtServer", instance, M + "txtServerFriendlyName", "", "cmbAuthType", "sqlAuth",
            "txtLogin", login, "txtPassword", password, M + "btnNewServer", "Add Server");
    }

    static Browser WithServer()
    {
        Browser browser = Register("web" + Guid.NewGuid());
        AddServer(browser, "127.0.0.1,14330", "rss", "rss");
        // With a single server added, the first serverid in the resulting page is that server's.
        browser.ServerId = browser.Find("serverid=([0-9a-f-]+)");
        return browser;
    }

    [Fact]
    public void RegisterLandsOnAddServerAndRefusesBadEntries()
    {
        string name = "new" + Guid.NewGuid();
        Assert.Contains("SqlServerManager.aspx", Register(name).Url.ToString());
        Browser browser = new Browser();
        browser.Get("UserAdminNew.aspx");
        // Each Post submits the form of the error page just returned; the reused name, mismatched
        // confirmation and empty name each produce their own message.
        Assert.Contains("already exists", browser.Post(null, "txtUsername", name, "txtPassword", "pw", "txtPassConfirm", "pw", "btnNewUser", "Register"));
        Assert.Contains("Failed to validate the password", browser.Post(null, "txtUsername", "x" + name, "txtPassword", "a", "txtPassConfirm", "b", "btnNewUser", "Register"));
        Assert.Contains("user name is required", browser.Post(null, "txtUsername", "", "txtPassword", "a", "txtPassConfirm", "a", "btnNewUser", "Register"));
    }

    [Fact]
    public void SignInChangesPasswordAndRefusesWrongOnes()
    {
        string name = "sign" + Guid.NewGuid();
        string userId = Register(name).UserId;
        // A browser without the sign-in cookie that knows only the user id must be sent back to
        // UserAdmin.aspx from each of these pages; each path ends in ? or & so the userid
        // parameter appends correctly.
        foreach (string page in new[] { "SqlServerManager.aspx?", "JobFeedManager.aspx?", "QueryFeedManager.aspx?action=new&", "DatabaseInfoFeedManager.aspx?action=new&", "ProfileWorker.aspx?action=ftlogin&" })
        {
            Browser stranger = new Browser();
            stranger.Get(page + "userid=" + userId);
            Assert.Equal("/UserAdmin.aspx", stranger.Url.AbsolutePath);
        }
        Browser browser = new Browser();
        // The sign-in page is reloaded before each attempt so its form is fresh; an empty new
        // password leaves the password unchanged.
        Func<string, string, string> signIn = (password, newPassword) =>
        {
            browser.Get("UserAdmin.aspx");
            return browser.Post(null, "txtUsername", name, "txtPassword", password, "txtNewPassword", newPassword, "txtConfNewPassword", newPassword, "btnExisting", "Sign in");
        };
        Assert.Contains("password for the specified user is invalid", signIn("bad", ""));
        browser.Get("UserAdmin.aspx");
        Assert.Contains("Failed to validate the new password", browser.Post(null, "txtUsername", name, "txtPassword", "pw", "txtNewPassword", "a", "txtConfNewPassword", "b", "btnExisting", "Sign in"));
        // After changing to pw2 the old password is refused and pw2 reaches the welcome text.
        signIn("pw", "pw2");
        Assert.Contains("SqlServerManager.aspx", browser.Url.ToString());
        Assert.Contains("password for the specified user is invalid", signIn("pw", ""));
        Assert.Contains("Welcome Full " + name, signIn("pw2", ""));
    }

    [Fact]
    public void AddServerListsItInTheMasterPage()
    {
        Browser browser = Register("add" + Guid.NewGuid());
        Assert.Contains("Missing SQL Server instance", AddServer(browser, "", "rss", "rss"));
        Assert.Contains("Login failed", AddServer(browser, "127.0.0.1,14330", "rss", "wrong"));
        string page = AddServer(browser, "127.0.0.1,14330", "rss", "rss");
        Assert.Contains("JobFeedManager.aspx", browser.Url.ToString());
        // The new server must appear as the selected cell in the master page's server list, and
        // its links carry the user id with & escaped as &amp;.
        Assert.Matches("<td class='selectedCell'><a [^>]*>127.0.0.1,14330</a>", page);
        Assert.Contains("href=\"QueryFeedManager.aspx?action=new&amp;userid=" + browser.UserId, page);
        // The add form lives on SqlServerManager.aspx, so it is loaded again before the duplicate
        // is tried.
        browser.Get("SqlServerManager.aspx?userid=" + browser.UserId);
        Assert.Contains("already been added", AddServer(browser, "127.0.0.1,14330", "rss", "rss"));
    }

    [Fact]
    public void DisplayAndRemoveServer()
    {
        Browser browser = WithServer();
        browser.Get("ProfileWorker.aspx?action=display&userid=" + browser.UserId + "&serverid=" + browser.ServerId);
        Assert.Contains("JobFeedManager.aspx", browser.Url.ToString());
        browser.Get("ProfileWorker.aspx?action=remove&userid=" + browser.UserId + "&serverid=" + browser.ServerId);
        Assert.Contains("SqlServerManager.aspx", browser.Url.ToString());
        Assert.DoesNotContain("127.0.0.1,14330", browser.Page);
    }

    /// <summary>
    /// Builds the job-preference form: the first status and schedule list items, naming-rule list
    /// value 2, pattern "Backup" and the history count, followed by any extra pairs.
    /// </summary>
    static string[] JobFields(string status, string history, params string[] more)
    {
        return new[] { M + "lstStatusType$0", status, M + "lstScheduleType$0", "1", M + "lstNamingRule", "2", M + "txtNamingPattern", "Backup",
            M + "txtMaxHistRec", history }.Concat(more).ToArray();
    }

    [Fact]
    public void JobPreferencesAreSavedAlsoWhenSwitchingServer()
    {
        Browser browser = WithServer();
        // An empty status item must be refused; a valid save then shows two feed links, jobs and
        // history.
        Assert.Contains("at least one job status", browser.Post(null, JobFields("", "5", M + "btnSaveChanges", "Save")));
        browser.Post(null, JobFields("1", "5", M + "btnSaveChanges", "Save"));
        Assert.Equal(2, browser.FeedLinks("(jobs|history)").Length);
        Assert.Contains("value=\"Backup\"", browser.Get("JobFeedManager.aspx?userid=" + browser.UserId + "&serverid=" + browser.ServerId));

        browser.Get("SqlServerManager.aspx?userid=" + browser.UserId);
        AddServer(browser, "localhost,14330", "rss", "rss");
        browser.Get("JobFeedManager.aspx?userid=" + browser.UserId + "&serverid=" + browser.ServerId);
        // The second server's id is scraped from the master page link ending in its instance text;
        // &quot; appears because that quote sits escaped inside an attribute.
        string other = browser.Find("serverid=([0-9a-f-]+)&quot;[^>]*>localhost,14330<");
        // Setting __EVENTTARGET mimics clicking the second server in the master list while posting
        // the job fields; the test then expects to land on the other server and the first server
        // to have kept history 7.
        browser.Post("ProfileWorker.aspx?action=upgpref&userid=" + browser.UserId + "&serverid=" + other, JobFields("1", "7", "__EVENTTARGET", "ctl00$rptServers$ctl02$lnkServer"));
        Assert.Contains("serverid=" + other, browser.Url.ToString());
        browser.Get("JobFeedManager.aspx?userid=" + browser.UserId + "&serverid=" + browser.ServerId);
        // The history box is the input of size 3, and it must now hold 7.
        Assert.Equal("7", browser.Find("value=\"([^\"]*)\" size=\"3\""));
    }

    [Fact]
    public void QueryFeedIsCreatedEditedServedAndDeleted()
    {
        Browser browser = WithServer();
        browser.Get("QueryFeedManager.aspx?action=new&userid=" + browser.UserId + "&serverid=" + browser.ServerId);
        string[] fields = { M + "lstDatabases", "Sales", M + "txtName", "Orders", M + "txtDefinition", "SELECT customer, url FROM Orders", M + "txtMaxRec", "2",
            M + "lstFieldsPerRow", "1", M + "txtItemTitleField", "customer", M + "txtTitelUrlField", "url", M + "btnSaveChanges", "Save" };
        // Take(4) keeps the database and name pairs and Skip(6) drops the txtDefinition pair at
        // indexes 4 and 5, so only the definition is missing.
        Assert.Contains("missing query definition", browser.Post(null, fields.Take(4).Concat(fields.Skip(6)).ToArray()));
        browser.Post(null, fields);
        Assert.Contains("action=edit", browser.Url.ToString());
        // Only the name value equals "Orders" exactly, so this renames the query and leaves the
        // definition text as it is.
        browser.Post(null, fields.Select(field => field == "Orders" ? "Customers" : field).ToArray());
        string feed = browser.FeedLinks("query").Single();
        Assert.Contains(">Customers</a>", browser.Page);
        // With MaxRecords 2 and customer as the title field, the feed's item titles are the
        // customer values of the first two rows returned.
        Assert.Equal(new[] { "Contoso", "Fabrikam" }, XDocument.Parse(browser.Get(feed)).Descendants("item").Select(item => item.Element("title").Value));
        browser.Get("QueryFeedManager.aspx?action=delete&userid=" + browser.UserId + "&serverid=" + browser.ServerId + "&queryid=" + browser.Find("queryid=([0-9a-f-]+)"));
        Assert.Contains("action=new", browser.Url.ToString());
        Assert.Empty(browser.FeedLinks("query"));
    }

    [Fact]
    public void DatabaseInfoFeedIsAddedServedAndDeleted()
    {
        Browser browser = WithServer();
        browser.Get("DatabaseInfoFeedManager.aspx?action=new&userid=" + browser.UserId + "&serverid=" + browser.ServerId);
        // The list posts an option value rather than the name, so the value of the Sales option is
        // scraped.
        browser.Post(null, M + "lstDatabases", browser.Find("<option value=\"([^\"]*)\">Sales<"), M + "btnSaveChanges", "Add");
        string feed = browser.FeedLinks("dbinfo").Single();
        Assert.Contains("Last backup of Sales", browser.Get(feed));
        browser.Get("DatabaseInfoFeedManager.aspx?action=new&userid=" + browser.UserId + "&serverid=" + browser.ServerId);
        // The database id is taken as the text after the last '=' in the feed link.
        browser.Get("DatabaseInfoFeedManager.aspx?action=delete&userid=" + browser.UserId + "&serverid=" + browser.ServerId + "&dbid=" + feed.Split('=').Last());
        Assert.Empty(browser.FeedLinks("dbinfo"));
    }

    [Fact]
    public void JobFeedsAreServedAsRss()
    {
        Browser browser = WithServer();
        foreach (string feed in browser.FeedLinks("(jobs|history)"))
        {
            XDocument rss = XDocument.Parse(browser.Get(feed));
            Assert.Equal("2.0", rss.Root.Attribute("version").Value);
            // Each feed must be RSS 2.0, carry a processing instruction naming Feed/rss.xsl, and
            // contain at least one item.
            Assert.Contains(rss.Nodes().OfType<XProcessingInstruction>(), pi => pi.Data.Contains("Feed/rss.xsl"));
            Assert.NotEmpty(rss.Descendants("item"));
        }
    }

    [Fact]
    public void FooterPagesAndVersion()
    {
        Browser browser = new Browser();
        // These pages need no sign-in; the footer version must show at least major.minor digits.
        Assert.Matches("Version: \\d+\\.\\d+", browser.Get("UserAdmin.aspx"));
        Assert.Contains("<h1>", browser.Get("Privacy.aspx"));
        Assert.Contains("<h1>", browser.Get("TermOfUse.aspx"));
    }
}
