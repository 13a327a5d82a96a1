/*
 * Routes a user to the right management page according to the "action" query string, without
 * rendering anything of its own. "ftlogin" starts the session for the user and opens the first SQL
 * Server. "display" picks the page for the tab index saved in the session, and "remove" deletes a
 * server from the profile and shows another one. "upgpref" first saves the job preferences posted
 * from JobFeedManager and then displays the requested server. Response.Redirect ends the request,
 * so code after a redirect that fires doesn't run.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


using RssReporter.Code;
using mibeDex.RssReporter;

public class ProfileWorker : System.Web.UI.Page
    {
    #region Constants
    /// <summary>
    /// These values are compared with the "action" value through CompareHelper.Compare; Page_Load
    /// handles only these four.
    /// </summary>
    private String firstTimeAction = "ftlogin";
    private String displayServerAction = "display";
    private String removeServerAction = "remove";
    private String updatePrefAction = "upgpref";
    #endregion

    #region Xml-Node-Attributes
    #endregion

    #region Fields
    #region -> Web Controls
    #endregion
    #endregion

    #region Properties
    /// <summary>
    /// ASP.NET sets this for cross-page postbacks and transfers; the cast assumes that the source
    /// page is a JobFeedManager.
    /// </summary>
    public JobFeedManager PreviousPage
        {
        get
            {
            return (JobFeedManager)base.PreviousPage;
            }
        }
    #endregion

    #region Methods
    private void FirstTimeLogin(String userId)
        {
        User user = null;
        UserProfile profile = null;
        String strServerId;
        ExceptionLog errorLog;
        Boolean hasErrors = false;

        try
            {
            //On first time login, the UI will load the settings based on the specified user id
            SessionHelper.InitSession(userId);
            }
        catch (ReporterException rptEx)
            {
            errorLog = new ExceptionLog();
            errorLog.WriteLine(rptEx);
            hasErrors = true;
            }
        catch (Exception ex)
            {
            errorLog = new ExceptionLog();
            errorLog.WriteLine(ex);
            hasErrors = true;
            }
        // Failures from InitSession are logged and send the user back to the sign-in page.
        if (hasErrors)
            Response.Redirect("UserAdmin.aspx");

        user = SessionHelper.GetUser();
        profile = SessionHelper.GetUserProfile();
        if (user == null || profile == null)
            Response.Redirect("UserAdmin.aspx");

        //Display the first SQL Server
        if (profile.SqlServerContainer.SQLServers.Count > 0)
            {
            // Tab 0 is the job feed tab, which DisplayServer and JobFeedManager also use.
            SessionHelper.SaveSelectedTabIndex(0);
            strServerId = profile.SqlServerContainer.SQLServers[0].ServerId;
            SessionHelper.SaveSqlServerId(strServerId);
            Response.Redirect("JobFeedManager.aspx?userid=" + userId + "&serverid=" + strServerId);
            }
        else
            {
            // With no servers, the server id is cleared and the user is sent to add one.
            SessionHelper.SaveSqlServerId(null);
            Response.Redirect("SqlServerManager.aspx?userid=" + userId);
            }
        }

    /// <summary>
    /// Chooses the page from the tab index in the session. Tab 1 goes to the query feed page: it
    /// edits the first query for this server, or creates a new one when there are no queries or no
    /// profile. Tab 2 goes to the database info page in new mode. Any other index, including 0 and
    /// -1, goes to JobFeedManager. For example, tab 1 with queries saved for the server opens the
    /// first query's edit form.
    /// </summary>
    private void DisplayServer(String userId, String sqlServerId)
        {
        UserProfile uProfile = SessionHelper.GetUserProfile();

        List<DynamicQuery> queries;
        Int32 selectedTabIndex = SessionHelper.GetSelectedTabIndex();
        // A null or empty server id leaves out the serverid parameter.
        String url = "?userid=" + userId + (String.IsNullOrEmpty(sqlServerId) ? "" : "&serverid=" + sqlServerId);

        switch (selectedTabIndex)
            {
            //Dynamic Query Feeds
            case 1:
                if (uProfile == null)
                    {
                    Response.Redirect("QueryFeedManager.aspx" + url + "&action=new");
                    return;
                    }
                queries = uProfile.QueryContainer.GetQueries(sqlServerId);
                if (queries.Count == 0)
                    Response.Redirect("QueryFeedManager.aspx" + url + "&action=new");
                else
                    Response.Redirect("QueryFeedManager.aspx" + url + "&action=edit&queryid=" + queries[0].QueryId);
                break;
            //Database Info Feeds
            case 2:
                Response.Redirect("DatabaseInfoFeedManager.aspx" + url + "&action=new");
                break;
            //SQL Server Job Feeds
            default:

                Response.Redirect("JobFeedManager.aspx" + url);
                break;
            }
        }

    private void RemoveSqlServer(String userId, String sqlServerId)
        {
        mibeDex.RssReporter.UserProfile uProfile;
        SQLServer server = null;

        // Without a user id, the sign-in page is shown.
        if (String.IsNullOrEmpty(userId))
            Response.Redirect("UserAdmin.aspx");

        ExceptionLog errorLog;
        String strNextId;

        uProfile = SessionHelper.GetUserProfile();
        if (uProfile == null)
            DisplayServer(userId, sqlServerId);

        try
            {
            server = uProfile.SqlServerContainer.GetElementById(sqlServerId);
            if (server == null)
                {
                DisplayServer(userId, sqlServerId);
                return;
                }

            // The profile is written and put back in the session only when the removal reports
            // success.
            if (uProfile.RemoveSqlServer(server))
                {
                uProfile.SaveUser();
                uProfile.Save();
                SessionHelper.SaveUserProfile(uProfile);
                }
            //Display any Sql Server if available, otherwise go to SQL instance management tab
            if (uProfile.SqlServerContainer.SQLServers.Count > 0)
                {
                strNextId = uProfile.SqlServerContainer.SQLServers[0].ServerId;
                SessionHelper.SaveSqlServerId(strNextId);
                DisplayServer(userId, strNextId);
                }
            else
                {
                // Tab -1 and a null server id mark that no server is selected, which is also how
                // SqlServerManager records this state.
                SessionHelper.SaveSelectedTabIndex(-1);
                SessionHelper.SaveSqlServerId(null);
                Response.Redirect("SqlServerManager.aspx?userid=" + userId);
                }
            }
        catch (ReporterException rptEx)
            {
            errorLog = new ExceptionLog();
            errorLog.WriteLine(rptEx);
            }
        catch (Exception ex)
            {
            errorLog = new ExceptionLog();
            errorLog.WriteLine(ex);
            }
        }

    /// <summary>
    /// The server id in the session is the one the posting page showed. Preferences are saved for
    /// that server before the server in newSqlServerId is displayed.
    /// </summary>
    private void UpdatePreferences(String userId, String newSqlServerId)
        {
        String sqlServerId = SessionHelper.GetSqlServerId();
        int selectedTabIndex = SessionHelper.GetSelectedTabIndex();
        //Save the preferences only if the selected tab was
        //the SQL Server Job Management Tab; otherwise just dispay the selected SQL Server
        if (selectedTabIndex == 0)
            {
            // Without a cross-page postback from JobFeedManager there is nothing to save, and the
            // redirect inside DisplayServer ends the request before SavePreferences is reached.
            if (PreviousPage == null || !PreviousPage.IsCrossPagePostBack)
                DisplayServer(userId, newSqlServerId);
            // Errors are not displayed because the request leaves for another page right after.
            PreviousPage.SavePreferences(userId, sqlServerId, false);
            }
        DisplayServer(userId, newSqlServerId);
        }
    #endregion

    #region Events
    #region -> Page Events
    /// <summary>
    /// Only the first request is handled; a missing user id sends the visitor to sign in.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
        {
        if (IsPostBack)
            return;

        String strUserId = Request.QueryString["userid"];
        if (String.IsNullOrEmpty(strUserId))
            Response.Redirect("UserAdmin.aspx");

        String strSqlServerId = Request.QueryString["serverid"];
        String strAction = Request.QueryString["action"];

        if (mibeDex.RssReporter.Utils.CompareHelper.Compare(strAction, firstTimeAction) == 0)
            {
            FirstTimeLogin(strUserId);
            return;
            }

        if (mibeDex.RssReporter.Utils.CompareHelper.Compare(strAction, displayServerAction) == 0)
            DisplayServer(strUserId, strSqlServerId);
        else
            if (mibeDex.RssReporter.Utils.CompareHelper.Compare(strAction, removeServerAction) == 0)
                RemoveSqlServer(strUserId, strSqlServerId);
            else
                if (mibeDex.RssReporter.Utils.CompareHelper.Compare(strAction, updatePrefAction) == 0)
                    UpdatePreferences(strUserId, strSqlServerId);
        }
    #endregion
    #endregion
    }
