/*
 * Renders the signed-in user's job RSS feeds as a two-column table of icon and link. Page_Load
 * calls GetFeeds only on the first request. GetFeeds reads the profile and the current SQL Server
 * id from SessionHelper and splits the feeds by category. It then adds a header row, one row per
 * feed built by CreateImageCell and CreateTextCell, and a blank spacer for the current-status
 * section and for the history section.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using RssReporter.Code;
using mibeDex.RssReporter;

public class ucFeeds : System.Web.UI.UserControl
{
    protected Table tblFeeds;

    /// <summary>
    /// Builds the narrow 16-pixel icon column; a null feed yields a non-breaking space so each row
    /// keeps two cells.
    /// </summary>
    private void CreateImageCell(IFeed feed, TableRow row)
    {
        TableCell cell = new TableCell();
        cell.CssClass = "regularText";
        cell.Width = new Unit(16, UnitType.Pixel);
        cell.VerticalAlign = VerticalAlign.Middle;
        cell.HorizontalAlign = HorizontalAlign.Center;

        if (feed != null)
        {
            // Url and Name are attribute-encoded because they are concatenated into single-quoted
            // href, title and alt attributes.
            string url = HttpUtility.HtmlAttributeEncode(feed.Url);
            string name = HttpUtility.HtmlAttributeEncode(feed.Name);
            cell.Text = "<a href = '" + url + "' title='" + name + "' target='_blank'><img src='Images/rss_icon.png' alt='" + name + "'/></a>";
        }
        else
        {
            cell.Text = "&nbsp;";
        }
        row.Cells.Add(cell);
    }
    /// <summary>
    /// Builds the full-width text column holding the feed link.
    /// </summary>
    private void CreateTextCell(IFeed feed, TableRow row)
    {
        TableCell cell = new TableCell();
        cell.CssClass = "regularText";
        cell.Width = new Unit(100, UnitType.Percentage);
        cell.VerticalAlign = VerticalAlign.Middle;
        cell.HorizontalAlign = HorizontalAlign.Center;

        if (feed != null)
        {
            // Name is attribute-encoded for the title but HTML-encoded for the link text, since
            // the latter is element content rather than an attribute.
            cell.Text = "<a href = '" + HttpUtility.HtmlAttributeEncode(feed.Url) + "' title='" + HttpUtility.HtmlAttributeEncode(feed.Name) + "' target='_blank'>" + HttpUtility.HtmlEncode(feed.Name) + "</a>";
        }
        else
        {
            cell.Text = "&nbsp;";
        }
        row.Cells.Add(cell);
    }
    internal void GetFeeds()
    {
        //Jobs
        List<IFeed> feedsJobs = new List<IFeed>();
        List<IFeed> feedsJobHistory = new List<IFeed>();
        UserProfile profile = SessionHelper.GetUserProfile();
        string sqlServerId = SessionHelper.GetSqlServerId();
        // Any of these three early returns leaves the table with no rows at all, not even the
        // section headers.
        if (profile == null)
        {
            return;
        }
        if (profile.JobServerContainer == null)
        {
            return;
        }
        if (profile.JobServerContainer.Servers.Count == 0)
        {
            return;
        }

        List<IFeed> userFeeds = profile.GetJobFeeds(sqlServerId);
        // Feeds whose category is neither JobHistory nor Jobs are dropped from both sections.
        foreach (IFeed feed in userFeeds)
        {
            if (feed.Category == FeedCategory.JobHistory)
            {
                feedsJobHistory.Add(feed);
            }
            else if (feed.Category == FeedCategory.Jobs)
            {
                feedsJobs.Add(feed);
            }
        }
        TableRow row = new TableRow();
        row.Height = 12;
        TableCell cell = new TableCell();
        // ColumnSpan 2 lets the header text stretch across both the icon and link columns.
        cell.ColumnSpan = 2;
        cell.CssClass = "regularText";
        cell.Text = "RSS feeds that contain only current job status:";
        row.Cells.Add(cell);
        tblFeeds.Rows.Add(row);
        for (int i = 0; i < feedsJobs.Count; i++)
        {
            row = new TableRow();
            CreateImageCell(feedsJobs[i], row);
            CreateTextCell(feedsJobs[i], row);
            tblFeeds.Rows.Add(row);
        }

        // Empty spacer row separating the current-status section from the history section.
        row = new TableRow();
        row.Height = 12;
        cell = new TableCell();
        cell.ColumnSpan = 2;
        cell.CssClass = "regularText";
        cell.Text = "";
        row.Cells.Add(cell);
        tblFeeds.Rows.Add(row);

        row = new TableRow();
        cell = new TableCell();
        cell.ColumnSpan = 2;
        cell.CssClass = "regularText";
        cell.Text = "RSS feeds that contain current and historical job status:";
        row.Cells.Add(cell);
        tblFeeds.Rows.Add(row);
        for (int i = 0; i < feedsJobHistory.Count; i++)
        {
            row = new TableRow();
            CreateImageCell(feedsJobHistory[i], row);
            CreateTextCell(feedsJobHistory[i], row);
            tblFeeds.Rows.Add(row);

        }

        row = new TableRow();
        cell = new TableCell();
        cell.ColumnSpan = 2;
        cell.CssClass = "regularText";
        cell.Text = "";
        row.Cells.Add(cell);
        tblFeeds.Rows.Add(row);
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // Rows are built only on the initial request, not on postbacks.
        if (!IsPostBack)
        {
            GetFeeds();
        }
    }
}
