/*
 * Creates, edits and deletes the dynamic SQL queries behind a user's query feeds on one server.
 * Page_Load takes userid, serverid, action and queryid from the query string and records the
 * server and tab index 1 in session. On first load it resolves the profile, server and query,
 * deletes if asked, fills the form, and shows the query when editing. Save validates the form,
 * creates or updates the query on the profile, persists it and redirects to that query's edit
 * view. New redirects to an empty form. The action value decides which path runs.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using mibeDex.RssReporter;
using mibeDex.RssReporter.Utils;
using RssReporter.Code;

public partial class QueryFeedManager : RssPage
{
    private string userId, sqlServerId, queryId, action;
    private UserProfile uProfile;
    private SQLServer sqlServer;
    /// <summary>
    /// Set only when queryid names a query in the profile; the delete and edit paths depend on it.
    /// </summary>
    private DynamicQuery query;

    private void InitializeSettings()
    {
        uProfile = SessionHelper.GetUserProfile();
        if (uProfile == null)
        {
            this.panMain.Visible = false;
            return;
        }
        // Without the server the form is hidden and no query is looked up.
        sqlServer = uProfile.SqlServerContainer.GetElementById(sqlServerId);
        if (sqlServer == null)
        {
            this.panMain.Visible = false;
            return;
        }
        if (!String.IsNullOrEmpty(queryId))
        {
            query = uProfile.QueryContainer.GetElementById(queryId);
        }
    }

    /// <summary>
    /// Builds one HTML line per problem, each ending in "&lt;br/&gt;"; an empty result means valid.
    /// Max records may be blank, otherwise it must parse as an int of at least 0: "-5" and "abc"
    /// add the same message, while "0" passes.
    /// </summary>
    private string ValidateEntry()
    {
        string msg = "";
        if (lstDatabases.Text == "")
        {
            msg += " - missing SQL Server database<br/>";
        }
        if (txtName.Text.Trim() == "")
        {
            msg += " - missing query name<br/>";
        }
        if (txtDefinition.Text.Trim() == "")
        {
            msg += " - missing query definition<br/>";
        }
        try
        {
            if (txtMaxRec.Text.Trim() != "")
            {
                int i = int.Parse(txtMaxRec.Text);
                if (i < 0) msg += " - invalid number of records<br/>";
            }
        }
        catch
        {
            msg += " - invalid number of records<br/>";
        }
        return msg;
    }

    /// <summary>
    /// Lists database names, fields-per-row choices 1 to 4, and a trailing blank database entry;
    /// items are added by name only, so value equals text.
    /// </summary>
    private void PopulateFormData()
    {
        if (sqlServer != null)
        {
            foreach (SQLDatabase sqlDatabase in sqlServer.DatabaseContainer.Databases)
            {
                lstDatabases.Items.Add(sqlDatabase.Name);
            }
        }
        lstFieldsPerRow.Items.Add("1");
        lstFieldsPerRow.Items.Add("2");
        lstFieldsPerRow.Items.Add("3");
        lstFieldsPerRow.Items.Add("4");
        // With no databases, the list, New and Save buttons are disabled before the blank entry is
        // added.
        if (lstDatabases.Items.Count == 0)
        {
            lstDatabases.Enabled = false;
            lstDatabases.Width = new Unit(150, UnitType.Pixel);
            this.btnNewQuery.Enabled = false;
            this.btnSaveChanges.Enabled = false;
        }
        // The blank item has to exist, because DisplayQuery sets Text to "" when the query's
        // database is no longer on the server, and ListControl selects by value.
        lstDatabases.Items.Add("");
        chkIncludeColumnNames.Checked = true;
    }

    private void DisplayQuery(DynamicQuery dQuery)
    {
        if (lstDatabases.Items.Contains(new ListItem(dQuery.Database.Name)))
            lstDatabases.Text = dQuery.Database.Name;
        else
            lstDatabases.Text = "";
        txtName.Text = dQuery.Name;
        txtDescription.Text = dQuery.Description;
        txtDefinition.Text = dQuery.Definition;
        // MaxRecords -1 is shown as a blank box, and SavePreferences maps a blank box back to -1.
        txtMaxRec.Text = dQuery.MaxRecords == -1 ? "" : dQuery.MaxRecords.ToString();
        // DisplayFlag is shown and edited through the 1-to-4 fields-per-row list.
        lstFieldsPerRow.Text = dQuery.DisplayFlag.ToString();
        txtItemTitleField.Text = dQuery.TitleField;
        txtTitelUrlField.Text = dQuery.TitleLinkField;
        chkIncludeColumnNames.Checked = dQuery.IncludeFieldNames;
    }

    private void SavePreferences(string userId, string sqlServerId, bool displayErrors)
    {
        this.userId = userId;
        this.sqlServerId = sqlServerId;
        // Page_Load skips InitializeSettings on postback, so the profile, server and query are
        // resolved here.
        InitializeSettings();
        if (sqlServer == null || uProfile == null) return;
        // Only new or edit may save, and edit also needs an existing query; any other case returns
        // without a message.
        if (CompareHelper.Compare(action, "new") != 0 && CompareHelper.Compare(action, "edit") != 0)
        {
            return;
        }
        if (CompareHelper.Compare(action, "edit") == 0 && query == null)
        {
            return;
        }
        string msg = this.ValidateEntry();
        // With errors nothing is saved; the message reaches the master's error label only when
        // displayErrors is true.
        if (msg != "")
        {
            if (displayErrors)
            {
                msg = "Failed to save the dynamic query due to the following errors.<br/>" + msg;
                Master.ProcessError = msg;
            }
            return;
        }
        // The database is found by the selected item's text, matching how the list was filled by
        // name.
        SQLDatabase sqlDatabase = sqlServer.DatabaseContainer.GetElementByName(lstDatabases.SelectedItem.Text);
        if (CompareHelper.Compare(action, "new") == 0)
        {
            query = new DynamicQuery(sqlDatabase, this.txtDefinition.Text);
            uProfile.QueryContainer.Queries.Add(query);
        }
        else
        {
            query.Database = sqlDatabase;
            query.Definition = this.txtDefinition.Text.Trim();
        }
        query.Name = txtName.Text.Trim();
        query.Description = txtDescription.Text.Trim();
        // lstFieldsPerRow holds only 1 to 4, so parsing its text yields one of those.
        query.DisplayFlag = int.Parse(lstFieldsPerRow.Text);
        // A blank box becomes -1; ValidateEntry has already rejected non-numeric and negative
        // text.
        query.MaxRecords = txtMaxRec.Text.Trim() == "" ? -1 : int.Parse(txtMaxRec.Text.Trim());
        query.TitleField = txtItemTitleField.Text.Trim();
        query.TitleLinkField = txtTitelUrlField.Text.Trim();
        query.IncludeFieldNames = chkIncludeColumnNames.Checked;
        uProfile.Save();
        SessionHelper.SaveUserProfile(uProfile);
        // Redirect ends the request and reloads the page as the edit view of the saved query, now
        // carrying its queryid.
        Response.Redirect("QueryFeedManager.aspx?action=edit&userid=" + this.userId + "&serverid=" +  this.sqlServerId +
            "&queryid=" + query.QueryId);
    }

    /// <summary>
    /// Needs uProfile and query set; Page_Load calls it only when query is not null. The profile is
    /// saved only when removal succeeds, and it always redirects: to the server's first remaining
    /// query in edit mode, or to the new form when none is left.
    /// </summary>
    internal void DeleteQuery()
    {
        if (uProfile.QueryContainer.Remove(query))
        {
             uProfile.Save();
             SessionHelper.SaveUserProfile(uProfile);
        }
        List<DynamicQuery> queries = uProfile.QueryContainer.GetQueries(sqlServerId);
        if (queries.Count == 0)
        {
            Response.Redirect("QueryFeedManager.aspx?action=new&userid=" + userId + "&serverid=" + sqlServerId);
        }
        else
        {
            Response.Redirect("QueryFeedManager.aspx?action=edit&userid=" + userId + "&serverid=" +
                sqlServerId + "&queryid=" + queries[0].QueryId);
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        userId = Request.QueryString["userid"];
        sqlServerId = Request.QueryString["serverid"];
        action = Request.QueryString["action"];
        queryId = Request.QueryString["queryid"];
        if (SessionHelper.GetUser() == null) SessionHelper.InitSession(userId);
        SessionHelper.SaveSqlServerId(sqlServerId);
        SessionHelper.SaveSelectedTabIndex(1);
        Master.ProcessError = "";
        if (IsPostBack) return;
        InitializeSettings();
        // DeleteQuery always redirects, so the form below is filled only for other actions.
        if (CompareHelper.Compare(action, "delete") == 0 && query != null)
        {
            DeleteQuery();
        }
        PopulateFormData();
        if (CompareHelper.Compare(action, "edit") == 0 && query != null)
        {
            DisplayQuery(query);
        }
        // Tells the feeds control which query is current.
        if (query !=  null)
        {
            this.ucFeeds.SelectedQueryId = query.QueryId;
        }
    }

    protected void SavePreferences_Click(object sender, EventArgs e)
    {
        SavePreferences(userId, sqlServerId, true);
        // Reached only when SavePreferences returned without redirecting, such as after a
        // validation failure, so the feed list is rebuilt alongside the error.
        this.ucFeeds.GetFeeds();
    }

    protected void NewQuery_Click(object sender, EventArgs e)
    {
        Response.Redirect("QueryFeedManager.aspx?action=new&userid=" + userId + "&serverid=" + sqlServerId);
    }

    public Profile Master
    {
        get
        {
            return (Profile)base.Master;
        }
    }
}
