/*
 * User control that lists the ad-hoc query feeds of the SQL Server saved in the session, as rows
 * of tblFeeds. GetFeeds adds a heading row, then one row per feed, then a blank closing row. Each
 * feed row holds an icon link, a name link, Edit and Delete links to QueryFeedManager, and an
 * empty filler cell. The row whose query id equals SelectedQueryId is highlighted. Page_Load
 * builds the list only on the first request, and GetFeeds is internal so that a host page can
 * build the list after a postback.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using RssReporter.Code;
using mibeDex.RssReporter;
using mibeDex.RssReporter.Utils;

public class ucDynamicQueryFeeds : System.Web.UI.UserControl
    {
    #region Fields
    protected Table tblFeeds;
    private String selQueryId = "";
    #endregion

    #region Properties
    /// <summary>
    /// The host sets this before GetFeeds runs; an empty value highlights no row.
    /// </summary>
    public String SelectedQueryId
        {
        get { return selQueryId; }
        set { selQueryId = value; }
        }
    #endregion

    #region Methods
    private void CreateImageCell(IFeed feed, TableRow row)
        {
        TableCell cell;

        cell = new TableCell();
        cell.CssClass = "regularText";
        cell.Width = Unit.Pixel(16);
        cell.VerticalAlign = VerticalAlign.Middle;
        cell.HorizontalAlign = HorizontalAlign.Center;
        cell.Text = "<a href = '" + feed.Url + "' title='" + feed.Name +
            "' target='_blank'><img src='Images/rss_icon.png' alt='" + feed.Name + "'/></a>";
        row.Cells.Add(cell);
        }

    private void CreateTextCell(IFeed feed, TableRow row)
        {
        TableCell cell;
        // An empty description falls back to the feed name for the link tooltip.
        String description = String.IsNullOrEmpty(feed.Description) ? feed.Name : feed.Description;

        cell = new TableCell();
        cell.CssClass = "regularText";
        cell.Width = Unit.Pixel(500);
        cell.VerticalAlign = VerticalAlign.Middle;
        cell.HorizontalAlign = HorizontalAlign.Center;
        cell.Text = "<a href = '" + feed.Url + "' title='" + description +
            "' target='_blank'>" + feed.Name + "</a>";
        row.Cells.Add(cell);
        }

    private void CreateUrlCell(String action, String userId, String sqlServerId, DynamicQueryFeed feed, TableRow row, String urlLabel)
        {
        TableCell cell;

        cell = new TableCell();
        cell.CssClass = "regularText";
        cell.Width = Unit.Pixel(40);
        cell.VerticalAlign = VerticalAlign.Middle;
        cell.HorizontalAlign = HorizontalAlign.Center;

        // Links to QueryFeedManager with the action, user, server and query ids; ResolveUrl makes
        // the page path relative to this control's location.
        cell.Text = "<a href = '" + this.ResolveUrl("QueryFeedManager.aspx") + "?action=" + action + "&userid=" + userId +
                            "&serverid=" + sqlServerId + "&queryid=" + feed.QueryId + "'>" + urlLabel + "</a>";
        row.Cells.Add(cell);
        }

    internal void GetFeeds()
        {
        mibeDex.RssReporter.UserProfile uProfile;
        mibeDex.RssReporter.User user;
        String sqlServerId;

        uProfile = SessionHelper.GetUserProfile();
        user = SessionHelper.GetUser();
        sqlServerId = SessionHelper.GetSqlServerId();
        // Without a user, a profile or a selected server, nothing is added, not even the heading
        // row.
        if (user == null || uProfile == null || String.IsNullOrEmpty(sqlServerId))
            return;
        String userId = user.UserId;

        TableRow tRow = new TableRow();
        tRow.Height = 12;

        TableCell cell = new TableCell();
        // Spans the five cells that each feed row has.
        cell.ColumnSpan = 5;
        cell.CssClass = "regularText";
        cell.Text = "Ad-Hoc Query Feeds:";
        tRow.Cells.Add(cell);
        tblFeeds.Rows.Add(tRow);

        foreach (DynamicQueryFeed feed in uProfile.GetDynamicQueryFeeds(sqlServerId))
            {
            tRow = new TableRow();
            if (!String.IsNullOrEmpty(selQueryId) && CompareHelper.Compare(selQueryId, feed.QueryId) == 0)
                tRow.CssClass = "selectedCell";

            CreateImageCell(feed, tRow);
            CreateTextCell(feed, tRow);
            CreateUrlCell("edit", userId, sqlServerId, feed, tRow, "Edit");
            CreateUrlCell("delete", userId, sqlServerId, feed, tRow, "Delete");

            // This filler cell completes the five cells of each feed row.
            cell = new TableCell();
            cell.BackColor = System.Drawing.Color.FromArgb(250, 250, 250);
            cell.Text = "";
            tRow.Cells.Add(cell);
            tblFeeds.Rows.Add(tRow);
            }

        tRow = new TableRow();
        tRow.Height = 12;
        cell = new TableCell();
        cell.ColumnSpan = 5;
        cell.CssClass = "regularText";
        cell.Text = "";
        tRow.Cells.Add(cell);
        tblFeeds.Rows.Add(tRow);
        }
    #endregion

    #region Events
    /// <summary>
    /// Table rows built in code aren't kept in view state, so after a postback the table stays
    /// empty until a host calls GetFeeds.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
        {
        if (!IsPostBack)
            GetFeeds();
        }
    #endregion
    }
