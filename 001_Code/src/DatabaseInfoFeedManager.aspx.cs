/*
 * Lets the session user choose databases of one SQL Server to publish as info feeds, and removes a
 * feed when the query string asks for it. Page_Load reads userid, serverid, dbid and action from
 * the query string and stores the server id and tab index 2 in session. On first load it resolves
 * the profile and server, handles a delete, and fills the list with databases that are not feeding
 * yet. On postback the save button adds the chosen database to the profile, persists it to its
 * store and to session, and has the feeds control rebuild its table.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using mibeDex.RssReporter;
using mibeDex.RssReporter.Utils;
using RssReporter.Code;

public partial class DatabaseInfoFeedManager : RssPage
{
    /// <summary>
    /// Query-string values are read again on every request in Page_Load; SavePreferences overwrites
    /// userId and sqlServerId with its arguments.
    /// </summary>
    private string userId, sqlServerId, databaseId, action;
    private UserProfile uProfile;
    private SQLServer sqlServer;

    /// <summary>
    /// Typed access to the Profile master, used to clear its error label on each load.
    /// </summary>
    public Profile Master
    {
        get
        {
            return (Profile)base.Master;
        }
    }

    private void InitializeSettings()
    {
        uProfile = SessionHelper.GetUserProfile();
        if (uProfile == null)
        {
            this.panMain.Visible = false;
            return;
        }
        // The lookup uses the serverid read in Page_Load, so InitializeSettings must run after the
        // query string has been read.
        sqlServer = uProfile.SqlServerContainer.GetElementById(sqlServerId);
        if (sqlServer == null)
        {
            this.panMain.Visible = false;
        }
    }

    private void PopulateFormData()
    {
        if (uProfile == null || sqlServer == null) return;
        foreach (SQLDatabase sqlDatabase in sqlServer.DatabaseContainer.Databases)
        {
            // Only databases not already in the profile's info feed list are offered. For example,
            // a server with three databases, one of them already feeding, yields a two-item list.
            if (uProfile.InfoFeedDatabases.GetElementById(sqlDatabase.DatabaseId) == null)
            {
                lstDatabases.Items.Add(new ListItem(sqlDatabase.Name, sqlDatabase.DatabaseId));
            }
        }
        // With nothing to offer, the list and save button are disabled and the empty list is given
        // a fixed 150 px width.
        if (lstDatabases.Items.Count == 0)
        {
            this.btnSaveChanges.Enabled = false;
            lstDatabases.Enabled = false;
            lstDatabases.Width = new Unit(150, UnitType.Pixel);
        }
        else
        {
            lstDatabases.Enabled = true;
            this.btnSaveChanges.Enabled = true;
        }
    }

    internal void DeleteFeed()
    {
        if (uProfile != null)
        {
            // The profile is saved only when Remove reports success. The redirect then replaces
            // the delete URL with the action=new URL for the same user and server.
            if (!string.IsNullOrEmpty(databaseId) && uProfile.InfoFeedDatabases.Remove(databaseId))
            {
                uProfile.Save();
                SessionHelper.SaveUserProfile(uProfile);
                Response.Redirect("DatabaseInfoFeedManager.aspx?action=new&userid="
                    + userId + "&serverid=" + sqlServerId);
            }
        }
    }

    private void SavePreferences(string userId, string sqlServerId, bool displayErrors)
    {
        this.userId = userId;
        this.sqlServerId = sqlServerId;
        // An empty list means there is nothing to add, so the method stops before touching the
        // profile.
        if (lstDatabases.Items.Count == 0) return;
        // Page_Load returns early on postback, so uProfile and sqlServer are resolved here for the
        // click.
        InitializeSettings();
        if (sqlServer != null && uProfile != null)
        {
            SQLDatabase sqlDatabase = sqlServer.DatabaseContainer.GetElementById(lstDatabases.SelectedItem.Value);
            // The duplicate check keeps a resubmitted form from adding the same database twice.
            if (sqlDatabase != null && uProfile.InfoFeedDatabases.GetElementById(sqlDatabase.DatabaseId) == null)
            {
                uProfile.InfoFeedDatabases.Databases.Add(sqlDatabase);
                lstDatabases.Items.Remove(new ListItem(sqlDatabase.Name, sqlDatabase.DatabaseId));
                if (lstDatabases.Items.Count == 0)
                {
                    btnSaveChanges.Enabled = false;
                }
                uProfile.Save();
                SessionHelper.SaveUserProfile(uProfile);
            }
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        userId = Request.QueryString["userid"];
        sqlServerId = Request.QueryString["serverid"];
        databaseId = Request.QueryString["dbid"];
        action = Request.QueryString["action"];
        if (SessionHelper.GetUser() == null) SessionHelper.InitSession(userId);
        SessionHelper.SaveSqlServerId(sqlServerId);
        SessionHelper.SaveSelectedTabIndex(2);
        Master.ProcessError = "";
        // On postback the list comes back from view state, and the click handler does the rest.
        if (IsPostBack) return;
        InitializeSettings();
        // A successful DeleteFeed redirects and ends the request, so the list below is filled only
        // when nothing was deleted.
        if (CompareHelper.Compare(action, "delete") == 0)
        {
            DeleteFeed();
        }
        PopulateFormData();
    }

    protected void SavePreferences_Click(object sender, EventArgs e)
    {
        this.SavePreferences(userId, sqlServerId, true);
        // The feeds table is rebuilt so the newly added feed shows in the same response.
        this.ucFeeds.GetFeeds();
    }
    
}
