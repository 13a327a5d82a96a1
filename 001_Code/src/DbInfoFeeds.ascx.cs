/*
 * Renders the session user's database info feeds for the selected SQL Server as rows of a
 * four-column table. GetFeeds reads the profile, server id and user from session and adds a header
 * row. It then adds one row per feed, with an RSS icon link, a name link, a delete link back to
 * DatabaseInfoFeedManager.aspx and an empty cell, followed by a blank closing row. It runs on
 * first load, and again whenever the manager page calls it after saving.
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

public partial class DbInfoFeeds : System.Web.UI.UserControl
{
    /// <summary>
    /// Narrow centred cell holding the RSS icon, linked to the feed URL and opening in a new
    /// window.
    /// </summary>
    private void CreateImageCell(IFeed feed, TableRow row)
    {
        TableCell cell = new TableCell();
        cell.CssClass = "regularText";
        cell.Width = 16;
        cell.VerticalAlign = VerticalAlign.Middle;
        cell.HorizontalAlign = HorizontalAlign.Center;
        cell.Text = "<a href = '" + feed.Url + "' title='" + feed.Name +
                    "' target='_blank'><img src='Images/rss_icon.png' alt='" + feed.Name + "'/></a>";
        row.Cells.Add(cell);
    }

    /// <summary>
    /// Wide centred cell holding the feed name as a link to the same URL.
    /// </summary>
    private void CreateTextCell(IFeed feed, TableRow row)
    {
        TableCell cell = new TableCell();
        cell.CssClass = "regularText";
        cell.Width = new Unit(500, UnitType.Pixel);
        cell.VerticalAlign = VerticalAlign.Middle;
        cell.HorizontalAlign = HorizontalAlign.Center;
        cell.Text = "<a href = '" + feed.Url + "' title='" + feed.Name + "' target='_blank'>" + feed.Name + "</a>";
        row.Cells.Add(cell);
    }

    /// <summary>
    /// Builds the action link, URL-encoding only sqlServerId. For example, action "delete", user u1
    /// and server "A\B" give "?action=delete&amp;userid=u1&amp;serverid=A%5cB&amp;dbid=" followed
    /// by the feed's DatabaseId.
    /// </summary>
    private void CreateUrlCell(string action, string userId, string sqlServerId, DatabaseInfoFeed feed,
                               TableRow row, string urlLabel)
    {
        TableCell cell = new TableCell();
        cell.CssClass = "regularText";
        cell.Width = 40;
        cell.VerticalAlign = VerticalAlign.Middle;
        cell.HorizontalAlign = HorizontalAlign.Center;
        cell.Text = "<a href = '" + ResolveUrl("DatabaseInfoFeedManager.aspx") + "?action=" + action +
                   "&userid=" + userId + "&serverid=" + HttpUtility.UrlEncode(sqlServerId) + "&dbid=" + feed.DatabaseId + "'>" +
                   urlLabel + "</a>";
        row.Cells.Add(cell);
    }

    internal void GetFeeds()
    {
        UserProfile uProfile = SessionHelper.GetUserProfile();
        string sqlServerId = SessionHelper.GetSqlServerId();
        // GetUser is dereferenced before any null check, so a user must already be in session when
        // this runs.
        string userId = SessionHelper.GetUser().UserId;
        // Without a profile, query container or selected server, no rows are added and the table
        // stays empty.
        if (uProfile == null || uProfile.QueryContainer == null || String.IsNullOrEmpty(sqlServerId)) return;
        TableRow trow = new TableRow();
        trow.Height = 12;
        TableCell cell = new TableCell();
        // The header spans four columns to match the icon, name, delete and spacer cells of each
        // feed row.
        cell.ColumnSpan = 4;
        cell.CssClass = "regularText";
        cell.Text = "Database Info Feeds:";
        trow.Cells.Add(cell);
        tblFeeds.Rows.Add(trow);
        List<DatabaseInfoFeed> feeds = uProfile.GetDatabaseInfoFeeds(sqlServerId);
        foreach (DatabaseInfoFeed feed in feeds)
        {
            trow = new TableRow();
            CreateImageCell(feed, trow);
            CreateTextCell(feed, trow);
            CreateUrlCell("delete", userId, sqlServerId, feed, trow, "Delete");
            // The fourth, empty cell keeps every feed row at four columns.
            cell = new TableCell();
            cell.CssClass = "regularText";
            cell.Text = "";
            trow.Cells.Add(cell);
            tblFeeds.Rows.Add(trow);
        }
        // A closing spacer row 12 high ends the table.
        trow = new TableRow();
        trow.Height = 12;
        cell = new TableCell();
        cell.ColumnSpan = 4;
        cell.CssClass = "regularText";
        cell.Text = "";
        trow.Cells.Add(cell);
        tblFeeds.Rows.Add(trow);
    }
    
    protected void Page_Load(object sender, EventArgs e)
    {
        // Rows added in code are not kept across postbacks, so on postback the table is filled
        // only when the hosting page calls GetFeeds.
        if (!IsPostBack)
        {
            this.GetFeeds();
        }
    }
}
