/*
 * Master page for the preference pages. It greets the session user and builds links to the job,
 * query and database info feed pages of the selected server. It bolds the link of the tab index
 * held in session, and exposes an error label and per-tab inline styles to content pages. The
 * content page's Load runs before the master's, so the server id and tab index a content page
 * saves in its Page_Load are already in session here.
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

public partial class Profile : System.Web.UI.MasterPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        User user = SessionHelper.GetUser();
        UserProfile uProfile = SessionHelper.GetUserProfile();
        string sqlServerId = SessionHelper.GetSqlServerId();
        // Redirect ends the request, so a missing user is never dereferenced below.
        if (user == null || uProfile == null)
        {
            Response.Redirect("UserAdmin.aspx");
        }
        // configure admin links
        lnkAddServer.NavigateUrl = "SqlServerManager.aspx?userid=" + user.UserId;

        // Greeting and tab links are set only on first load; on postback their text and URLs come
        // back from view state.
        if (this.IsPostBack) return;

        // The full name is preferred and the user name is the fallback; both are HTML-encoded
        // before going into the label.
        if (!String.IsNullOrEmpty(user.FullName))
        {
            lblUser.Text = "Welcome " + HttpUtility.HtmlEncode(user.FullName);
        }
        else
        {
            lblUser.Text = "Welcome " + HttpUtility.HtmlEncode(user.UserName);
        }
        // Without a selected server the three feed links keep their markup defaults.
        if (!String.IsNullOrEmpty(sqlServerId))
        {
            lnkJobFeedPreferences.NavigateUrl = "JobFeedManager.aspx?userid=" +
                user.UserId + "&serverid=" + sqlServerId;
            // The query link opens this server's first stored query in edit mode, or the new-query
            // form when the server has none.
            List<DynamicQuery> queries = uProfile.QueryContainer.GetQueries(sqlServerId);
            if (queries.Count == 0)
            {
                lnkQueryPreferences.NavigateUrl = "QueryFeedManager.aspx?action=new&userid=" +
                    user.UserId + "&serverid=" + sqlServerId;
            }
            else
            {
                lnkQueryPreferences.NavigateUrl = "QueryFeedManager.aspx?action=edit&userid=" +
                    user.UserId + "&serverid=" + sqlServerId + "&queryid=" + queries[0].QueryId;
            }
            lnkDbInfoFeed.NavigateUrl = "DatabaseInfoFeedManager.aspx?action=new&userid=" +
                user.UserId + "&serverid=" + sqlServerId;
        }
        // Index 0 bolds the job link, 1 the query link and 2 the database info link; -1, meaning
        // nothing is stored, bolds none.
        int tabIndex = SessionHelper.GetSelectedTabIndex();
        if (tabIndex == 0)
        {
            lnkJobFeedPreferences.Text = "<b>" + lnkJobFeedPreferences.Text + "</b>";
        }
        else if (tabIndex == 1)
        {
            lnkQueryPreferences.Text = "<b>" + lnkQueryPreferences.Text + "</b>";
        }
        else if (tabIndex == 2)
        {
            lnkDbInfoFeed.Text = "<b>" + lnkDbInfoFeed.Text + "</b>";
        }
    }

    /// <summary>
    /// Write-only. Content pages set it to "" on each load and to validation messages that contain
    /// HTML line breaks.
    /// </summary>
    public string ProcessError
    {
        set
        {
            lblError.Text = value;
        }
    }

    public int TabIndex
    {
        get
        {
            return SessionHelper.GetSelectedTabIndex();
        }
    }

    /// <summary>
    /// Each Tab*Style getter returns an inline style attribute for its own tab and "" otherwise;
    /// with index 1, only Tab2Style is non-empty.
    /// </summary>
    public string Tab1Style
    {
        get
        {
            if (SessionHelper.GetSelectedTabIndex() == 0)
            {
                return "style='border-bottom: none; background-color: #fafafa'";
            }
            else
            {
                return "";
            }
        }
    }

    public string Tab2Style
    {
        get
        {
            if (SessionHelper.GetSelectedTabIndex() == 1)
            {
                return "style='border-bottom: none; background-color: #fafafa'";
            }
            else
            {
                return "";
            }
        }
    }

    public string Tab3Style
    {
        get
        {
            if (SessionHelper.GetSelectedTabIndex() == 2)
            {
                return "style='border-bottom: none; background-color: #fafafa'";
            }
            else
            {
                return "";
            }
        }
    }
}
