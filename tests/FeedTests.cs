/*
 * A static constructor registers one user with one server and that server's Sales database, once
 * for the whole class, and saves both the user and the profile. Each test then reloads the
 * profile, rewrites the part it needs, saves it, and builds a feed from a parsed query string,
 * checking the items by title and description. InternalSettings values are process-wide, so the
 * tests that change them set them back at the end.
 */
using System.Linq;
using System.Web;
using System.Xml.Linq;
using mibeDex.RssReporter;
using Xunit;

// The four feeds through ReporterManager.CreateFeed, with the values a feed URL carries, against the stand-in's seed jobs.
public class FeedTests
{
    static readonly string UserId, ServerId;

    static FeedTests()
    {
        User user;
        UserProfile profile = LibraryTests.NewProfile(out user);
        // Uses a SQL login with agent false. GetElementByName returns null if the server lists no
        // Sales database, and the static constructor then fails.
        SQLDatabase sales = profile.AddJobServer(LibraryTests.Instance, "Stand-in", "rss", "rss", false).Server.DatabaseContainer.GetElementByName("Sales");
        profile.InfoFeedDatabases.Databases.Add(sales);
        // SaveUser comes first so that Users.xml holds the server the profile refers to; Load
        // skips references to unknown servers.
        profile.SaveUser();
        profile.Save();
        UserId = user.UserId;
        ServerId = sales.Server.ServerId;
    }

    static UserProfile Profile()
    {
        // Creates a fresh manager and profile on each call, so every test sees what the last Save
        // wrote.
        return new ReporterManager(true).GetProfile(UserId, true, false);
    }

    static XDocument Feed(string parameters)
    {
        // The serverid pair is always put first, and the caller supplies feed and any ids.
        // CreateFeed can return null, which would throw here, so UnknownIdsGiveNoFeed calls it
        // directly.
        return XDocument.Parse(ReporterManager.CreateFeed(UserId, HttpUtility.ParseQueryString("serverid=" + ServerId + "&" + parameters)).CreateFeed());
    }

    static string[] Titles(XDocument feed)
    {
        return feed.Descendants("item").Select(item => (string)item.Element("title")).ToArray();
    }

    static void Configure(byte status, byte schedule, NamingRuleType rule, string pattern, bool steps, int history)
    {
        UserProfile profile = Profile();
        ConfigurationInfo config = new ConfigurationInfo();
        config.ExecutionRule.RuleTypeFlag = status;
        config.ScheduleRule.RuleTypeFlag = schedule;
        config.NamingRule.RuleType = rule;
        config.NamingRule.RulePattern = pattern;
        config.DisplayStepCommand = steps;
        config.MaxHistoryRecords = history;
        // Overwrites the first job server's settings and saves them to the profile file before any
        // feed is built.
        profile.JobServerContainer.Servers[0].ServerConfiguration = config;
        profile.Save();
    }

    [Theory]
    [InlineData(7, 31, NamingRuleType.None, "", "Backup Sales,Backup msdb,Cleanup History,Index Rebuild,Nightly ETL")]
    [InlineData(1, 31, NamingRuleType.None, "", "Backup msdb,Nightly ETL")]
    [InlineData(4, 31, NamingRuleType.None, "", "Index Rebuild")]
    [InlineData(7, 1, NamingRuleType.None, "", "Backup Sales,Nightly ETL")]
    [InlineData(7, 12, NamingRuleType.None, "", "Index Rebuild,Nightly ETL")]
    [InlineData(7, 16, NamingRuleType.None, "", "Cleanup History")]
    [InlineData(7, 31, NamingRuleType.Equals, "backup sales", "Backup Sales")]
    [InlineData(7, 31, NamingRuleType.Compare, "BACKUP", "Backup Sales,Backup msdb")]
    [InlineData(7, 31, NamingRuleType.ServerExpression, "%Rebuild", "Index Rebuild")]
    [InlineData(7, 31, NamingRuleType.RegEx, "^(Index|Nightly)", "Index Rebuild,Nightly ETL")]
    public void JobsFeedKeepsTheJobsTheRulesAllow(byte status, byte schedule, NamingRuleType rule, string pattern, string expected)
    {
        Configure(status, schedule, rule, pattern, false, 10);
        XDocument feed = Feed("feed=jobs");
        // Only the text before the first colon of each title is compared, and both sides are
        // sorted, so neither item order nor the rest of the title matters.
        Assert.Equal(expected.Split(',').OrderBy(name => name), Titles(feed).Select(title => title.Split(':')[0]).OrderBy(name => name));
        // The channel title starts with the server's friendly name followed by a colon.
        Assert.StartsWith("Stand-in: ", (string)feed.Root.Element("channel").Element("title"));
    }

    [Fact]
    public void HistoryFeedKeepsTheNewestSelectedRunsAndStepsOnlyWhenAsked()
    {
        // With a history limit of 2 and step commands on, the feed keeps two runs, and the first
        // description shows its step's command.
        Configure(3, 31, NamingRuleType.Equals, "Backup Sales", true, 2);
        XDocument feed = Feed("feed=history");
        Assert.Equal(new[] { "Backup Sales: Succeeded", "Backup Sales: Failed" }, Titles(feed));
        string description = feed.Descendants("item").First().Element("description").Value;
        Assert.Contains("Last run: 2024-06-10 01:00:00", description);
        Assert.Contains("BACKUP DATABASE Sales", description);

        // With a different status value, step commands off and a limit of 10, two succeeded runs
        // remain and no command text appears.
        Configure(2, 31, NamingRuleType.Equals, "Backup Sales", false, 10);
        feed = Feed("feed=history");
        Assert.Equal(new[] { "Backup Sales: Succeeded", "Backup Sales: Succeeded" }, Titles(feed));
        Assert.DoesNotContain("BACKUP DATABASE", feed.ToString());
    }

    static XDocument QueryFeed(string definition, int maxRecords, int displayFlag, bool fieldNames)
    {
        UserProfile profile = Profile();
        DynamicQuery query = new DynamicQuery(profile.SqlServerContainer.SQLServers[0].DatabaseContainer.GetElementByName("Sales"), definition);
        query.MaxRecords = maxRecords;
        query.DisplayFlag = displayFlag;
        query.TitleField = "customer";
        query.TitleLinkField = "url";
        query.IncludeFieldNames = fieldNames;
        profile.QueryContainer.Queries.Add(query);
        profile.Save();
        return Feed("feed=query&queryid=" + query.QueryId);
    }

    [Fact]
    public void QueryFeedFollowsItsRecordsTitleLinkAndLayout()
    {
        // MaxRecords 3 caps the feed at three items. The customer column gives the title and the
        // url column the link, and the expected description shows two named fields per line.
        XDocument feed = QueryFeed("SELECT id, customer, amount, url FROM Orders ORDER BY id", 3, 2, true);
        Assert.Equal(new[] { "Contoso", "Fabrikam", "Northwind" }, Titles(feed));
        XElement first = feed.Descendants("item").First();
        Assert.Equal("http://example.com/orders/1", (string)first.Element("link"));
        Assert.Equal("id: 1, customer: Contoso<br/>amount: 120.5, url: http://example.com/orders/1", (string)first.Element("description"));

        // With -1 records, display value 4 and no field names, five items come back, and the
        // values appear without their column names.
        feed = QueryFeed("SELECT id, customer FROM dbo.Orders ORDER BY id", -1, 4, false);
        Assert.Equal(5, Titles(feed).Length);
        Assert.Equal("1, Contoso", (string)feed.Descendants("description").ElementAt(1));

        // A failing query still yields one item, whose title names the missing table.
        Assert.Single(Titles(QueryFeed("SELECT missing FROM NoSuchTable", -1, 1, true)), title => title.Contains("NoSuchTable"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DatabaseInfoFeedListsFilesAndLastBackup(bool charted)
    {
        // The static setting switches descriptions between markup with div elements and plain
        // text; the second item's description tells the two apart.
        InternalSettings.IEStyleDatabaseInfoFeed = charted;
        XDocument feed = Feed("feed=dbinfo&dbid=" + Profile().InfoFeedDatabases.Databases[0].DatabaseId);
        Assert.Equal(new[] { "Sales: 20 MB", "Sales_log: 6 MB", "Last backup of Sales: 2024-06-10 01:01" }, Titles(feed));
        Assert.Equal(charted, feed.Descendants("description").ElementAt(1).Value.Contains("<div"));
        // Leaves the setting true afterwards, whichever case ran.
        InternalSettings.IEStyleDatabaseInfoFeed = true;
    }

    [Theory]
    [InlineData(0, null)]
    [InlineData(1, "true")]
    [InlineData(2, "false")]
    public void GuidPermaLinkFollowsTheSetting(byte setting, string expected)
    {
        InternalSettings.RssItemGuidAttribute = setting;
        // Setting 0 writes no isPermaLink attribute, 1 writes "true" and 2 writes "false".
        Assert.Equal(expected, (string)Feed("feed=jobs").Descendants("guid").First().Attribute("isPermaLink"));
        // Resets to 0 so that other tests get guid elements without the attribute.
        InternalSettings.RssItemGuidAttribute = 0;
    }

    [Theory]
    [InlineData("unknown", "feed=jobs")]
    [InlineData(null, "feed=nothing")]
    [InlineData(null, "feed=query&queryid=unknown")]
    [InlineData(null, "feed=dbinfo&dbid=unknown")]
    public void UnknownIdsGiveNoFeed(string userId, string parameters)
    {
        // Covers an unknown user, an unknown feed name, an unknown query id and an unknown
        // database id; each gives null rather than an exception.
        Assert.Null(ReporterManager.CreateFeed(userId ?? UserId, HttpUtility.ParseQueryString("serverid=" + ServerId + "&" + parameters)));
        // Every case also checks that an unknown server id gives null.
        Assert.Null(ReporterManager.CreateFeed(UserId, HttpUtility.ParseQueryString("serverid=unknown&feed=jobs")));
    }
}
