/*
 * Exercises the reporter library end to end: users saved and reloaded through ReporterManager,
 * profiles holding job servers, dynamic queries and info-feed databases, and value equality of
 * ConfigurationInfo. Most assertions run against a freshly constructed manager, so they check what
 * was persisted rather than objects still in memory. NewProfile is the shared setup: it saves a
 * uniquely named user and opens that user's profile. The static constructor points every test at
 * one temporary web root for App_Data/Users.xml. The assembly attribute runs the tests one at a
 * time because they share that file and the SQL Server instance.
 */
using System;
using System.IO;
using System.Web;
using System.Xml.Linq;
using mibeDex.RssReporter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Users, profiles and servers through the library, against the SQL Server stand-in on 127.0.0.1,14330.
public class LibraryTests
{
    /// <summary>
    /// Host and port in SQL Server's "host,port" form, used by each AddJobServer call that must
    /// succeed; tests vary it (localhost, port 14339) to get a login failure or an unreachable
    /// server.
    /// </summary>
    public const string Instance = "127.0.0.1,14330";

    /// <summary>
    /// Runs once before the first use of the class, so every test and NewProfile write under the
    /// same folder; the Guid keeps separate runs from reading each other's Users.xml.
    /// </summary>
    static LibraryTests()
    {
        InternalSettings.WebRootFolder = Path.Combine(Path.GetTempPath(), "rss-tests-" + Guid.NewGuid());
    }

    /// <summary>
    /// The Guid suffix keeps repeated runs from colliding on an existing user name; the users are
    /// saved before the profile is requested, and the user comes back through the out parameter so
    /// callers can reload by UserId.
    /// </summary>
    public static UserProfile NewProfile(out User user)
    {
        ReporterManager manager = new ReporterManager(true);
        user = manager.AddUser("user" + Guid.NewGuid(), "Full Name", "secret");
        manager.SaveUsers();
        return manager.GetProfile(user.UserId, true, true);
    }

    [Fact]
    public void UsersAreFoundByNameAndIdAndChangeTheirPassword()
    {
        ReporterManager manager = new ReporterManager(true);
        User user = manager.AddUser("Alice" + Guid.NewGuid(), "Alice A", "pw1");
        manager.SaveUsers();
        // An empty user name must be refused with ReporterException, checked on the same manager
        // that already holds the new user.
        Assert.Throws<ReporterException>(() => manager.AddUser("", "x", "y"));

        // A new manager reads the saved users back, so the lookups below prove persistence; the
        // name is upper-cased to show that GetUserByName ignores case.
        manager = new ReporterManager(true);
        User found = manager.GetUserByName(user.UserName.ToUpperInvariant());
        Assert.Equal(user.UserId, found.UserId);
        Assert.Equal("Alice A", manager.GetUserById(user.UserId).FullName);
        Assert.True(found.PasswordValid("pw1"));
        found.Password = "pw2";
        manager.SaveUsers();

        // A third manager confirms that the changed password was saved: the old one no longer
        // validates and the new one does.
        found = new ReporterManager(true).GetUserById(user.UserId);
        Assert.False(found.PasswordValid("pw1"));
        Assert.True(found.PasswordValid("pw2"));
        // The saved file must not contain the new password text, so it is not stored as written.
        Assert.DoesNotContain("pw2", File.ReadAllText(Path.Combine(InternalSettings.WebRootFolder, "App_Data", "Users.xml")));
    }

    [Fact]
    public void AddJobServerReadsDatabasesAndRefusesBadServers()
    {
        User user;
        UserProfile profile = NewProfile(out user);
        // The database list is read when the server is added, so Sales and msdb are found with no
        // reload; ServerConfiguration stays null until one is assigned.
        JobServer jobServer = profile.AddJobServer(Instance, "Stand-in", "rss", "rss", false);
        Assert.NotNull(jobServer.Server.DatabaseContainer.GetElementByName("Sales"));
        Assert.NotNull(jobServer.Server.DatabaseContainer.GetElementByName("msdb"));
        Assert.Null(jobServer.ServerConfiguration);
        Assert.Same(jobServer, profile.JobServerContainer.GetElementBySqlServer(jobServer.Server));

        // Adding the same instance again fails with "already"; the localhost alias with a wrong
        // password fails on the login itself, and port 14339 fails because nothing answers there.
        Assert.Contains("already", Assert.Throws<ReporterException>(() => profile.AddJobServer(Instance, "", "rss", "rss", false)).Message);
        Assert.Contains("Login failed", Assert.Throws<ReporterException>(() => profile.AddJobServer("localhost,14330", "", "rss", "wrong", false)).Message);
        Assert.Throws<ReporterException>(() => profile.AddJobServer("127.0.0.1,14339", "", "rss", "rss", false));
        // After the three refusals only the first server remains, so a failed add leaves nothing
        // in the profile.
        Assert.Single(profile.SqlServerContainer.SQLServers);
    }

    [Fact]
    public void SavedProfileIsReadBackWithServersPreferencesQueriesAndInfoFeeds()
    {
        User user;
        UserProfile profile = NewProfile(out user);
        SQLServer server = profile.AddJobServer(Instance, "Stand-in", "rss", "rss", false).Server;
        // The rule type, pattern and history count differ from the defaults, so the equality check
        // after reload cannot pass merely by comparing two default objects.
        ConfigurationInfo config = new ConfigurationInfo();
        config.NamingRule.RuleType = NamingRuleType.RegEx;
        config.NamingRule.RulePattern = "^Backup";
        config.MaxHistoryRecords = 3;
        profile.JobServerContainer.Servers[0].ServerConfiguration = config;
        DynamicQuery query = new DynamicQuery(server.DatabaseContainer.GetElementByName("Sales"), "SELECT * FROM Orders");
        query.Name = "Orders";
        query.MaxRecords = 2;
        query.DisplayFlag = 3;
        query.TitleField = "customer";
        profile.QueryContainer.Queries.Add(query);
        profile.InfoFeedDatabases.Databases.Add(server.DatabaseContainer.GetElementByName("msdb"));
        profile.SaveUser();
        profile.Save();

        UserProfile read = new ReporterManager(true).GetProfile(user.UserId, true, false);
        SQLServer readServer = read.SqlServerContainer.SQLServers[0];
        Assert.Equal(server.ServerId, readServer.ServerId);
        Assert.Equal("Stand-in", readServer.FriendlyName);
        Assert.False(readServer.IsOffline());
        Assert.Equal(config, read.JobServerContainer.GetElementBySqlServer(readServer).ServerConfiguration);
        // Only the job server's configuration was set, so the profile default must still equal a
        // fresh ConfigurationInfo.
        Assert.Equal(new ConfigurationInfo(), read.DefaultConfiguration);
        DynamicQuery readQuery = read.QueryContainer.GetQueries(server.ServerId)[0];
        // The fields are compared as one array so a single assertion shows every mismatch; the
        // database comes back resolved by its name.
        Assert.Equal(new object[] { query.QueryId, "Orders", "SELECT * FROM Orders", "Sales", 2, 3, "customer" },
            new object[] { readQuery.QueryId, readQuery.Name, readQuery.Definition, readQuery.Database.Name, readQuery.MaxRecords, readQuery.DisplayFlag, readQuery.TitleField });
        Assert.Equal("msdb", read.InfoFeedDatabases.Databases[0].Name);
        // An unknown user id gives null, not an exception.
        Assert.Null(new ReporterManager(true).GetProfile("unknown", true, true));
    }

    [Fact]
    public void UnreachableServerIsReadOfflineAndRemovalTakesItsFeeds()
    {
        User user;
        UserProfile profile = NewProfile(out user);
        // The localhost alias is used so that its stored text can be rewritten in Users.xml below
        // without touching other entries.
        SQLServer server = profile.AddJobServer("localhost,14330", "", "rss", "rss", false).Server;
        profile.QueryContainer.Queries.Add(new DynamicQuery(server.DatabaseContainer.GetElementByName("Sales"), "SELECT 1"));
        profile.InfoFeedDatabases.Databases.Add(server.DatabaseContainer.GetElementByName("Sales"));
        profile.SaveUser();
        profile.Save();
        // Rewriting the saved instance to port 14339 makes the reloaded server unreachable, which
        // relies on the file holding the instance text as entered.
        File.WriteAllText(Path.Combine(InternalSettings.WebRootFolder, "App_Data", "Users.xml"),
            File.ReadAllText(Path.Combine(InternalSettings.WebRootFolder, "App_Data", "Users.xml")).Replace("localhost,14330", "localhost,14339"));

        UserProfile read = new ReporterManager(true).GetProfile(user.UserId, true, false);
        SQLServer offline = read.SqlServerContainer.GetElementById(server.ServerId);
        Assert.True(offline.IsOffline());
        // An offline server has no databases, yet its saved query feed is still listed.
        Assert.Empty(offline.DatabaseContainer.Databases);
        Assert.Single(read.GetDynamicQueryFeeds(server.ServerId));
        // The static CreateFeed takes the user id and a parsed query string; for an offline server
        // the jobs feed must hold exactly one item whose title reports the server can't be
        // reached.
        string feed = ReporterManager.CreateFeed(user.UserId, HttpUtility.ParseQueryString("feed=jobs&serverid=" + server.ServerId)).CreateFeed();
        Assert.Single(XDocument.Parse(feed).Descendants("item"), item => item.Element("title").Value.Contains("can't be reached"));

        // The first removal returns true and the second false because the server is already gone;
        // removal also drops its job server, queries and info-feed databases.
        Assert.True(read.RemoveSqlServer(offline));
        Assert.False(read.RemoveSqlServer(offline));
        Assert.Empty(read.JobServerContainer.Servers);
        Assert.Empty(read.QueryContainer.Queries);
        Assert.Empty(read.InfoFeedDatabases.Databases);
    }

    [Theory]
    [InlineData("status")]
    [InlineData("schedule")]
    [InlineData("naming")]
    [InlineData("pattern")]
    [InlineData("steps")]
    [InlineData("history")]
    public void ConfigurationEqualsTellsEachField(string field)
    {
        // Each case changes exactly one field from its default, and the Equal just below shows
        // that two fresh objects match, so the final NotEqual isolates that field; for "history",
        // MaxHistoryRecords 5 alone must make Equals false.
        ConfigurationInfo changed = new ConfigurationInfo();
        Assert.Equal(new ConfigurationInfo(), changed);
        switch (field)
        {
            case "status": changed.ExecutionRule.RuleTypeFlag = 1; break;
            case "schedule": changed.ScheduleRule.RuleTypeFlag = 2; break;
            case "naming": changed.NamingRule.RuleType = NamingRuleType.Compare; break;
            case "pattern": changed.NamingRule.RulePattern = "x"; break;
            case "steps": changed.DisplayStepCommand = true; break;
            case "history": changed.MaxHistoryRecords = 5; break;
        }
        Assert.NotEqual(new ConfigurationInfo(), changed);
    }
}
