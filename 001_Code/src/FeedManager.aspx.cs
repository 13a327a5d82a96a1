/*
 * Serves a feed document for the feed id in the "intid" query string. ReporterManager builds the
 * feed from the whole query string and its output is written to the response. A missing id, a null
 * feed or any exception ends the request with nothing written by this handler.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using mibeDex.RssReporter;

using RssReporter.Code;

public class FeedManager : RssPage
    {
    #region Events
    protected void Page_Load(object sender, EventArgs e)
        {
        try
            {
            String strFeedId = Request.QueryString["intid"];
            if (String.IsNullOrEmpty(strFeedId))
                return;

            IFeed feed = ReporterManager.CreateFeed(strFeedId, Request.QueryString);
            if (feed == null)
                return;

            //Send to the user
            Response.Write(feed.CreateFeed());
            }
        catch (Exception)
            {
            //Do not propagate the eception back to the client
            }
        }
    #endregion

    }
