/*
 * Base page that runs after each page's load phase and stores site-wide values in
 * InternalSettings. It records the site's physical root and root URL, the feed stylesheet and CSS
 * locations, the database info feed style and the RSS item guid setting. App settings override the
 * default locations, which are built under the site root URL as Feed/rss.xsl and Feed/rss.css.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Configuration;
using mibeDex.RssReporter;

namespace RssReporter.Code
    {
    public class RssPage : System.Web.UI.Page
        {
        #region Methods
        public RssPage()
            {
            }

        protected override void OnLoadComplete(EventArgs e)
            {
            String strCss = "";
            String strXslt = "";

            base.OnLoadComplete(e);

            InternalSettings.WebRootFolder = Server.MapPath("~/");

            String strWholePath = Request.Url.AbsoluteUri;
            // For example, application path /app and request path /app/Jobs.aspx give the relative
            // part /Jobs.aspx. Removing the full URL from the first position of that part leaves
            // the scheme, host and /app. For a root application the trimmed path is empty, so the
            // relative part is the whole path.
            String strRelativePath = Request.Url.AbsolutePath.Substring(Request.ApplicationPath.TrimEnd('/').Length);
            if (!String.IsNullOrEmpty(strWholePath))
                {
                InternalSettings.WebSiteRootUrl = strWholePath.Remove(strWholePath.IndexOf(strRelativePath));
                }

            strXslt = ConfigurationManager.AppSettings["RssXslt"];
            if (!String.IsNullOrEmpty(strXslt))
                InternalSettings.RssStylesheet = strXslt;
            else
                {
                if (Request.Url != null && Request.Url.AbsoluteUri.IndexOf(Request.Url.PathAndQuery) >= 0)
                    InternalSettings.RssStylesheet = InternalSettings.WebSiteRootUrl + @"/Feed/rss.xsl";
                }

            strCss = ConfigurationManager.AppSettings["RssCss"];
            if (!String.IsNullOrEmpty(strCss))
                InternalSettings.RssCss = strCss;
            else
                {
                if (Request.Url != null && Request.Url.AbsoluteUri.IndexOf(Request.Url.PathAndQuery) >= 0)
                    InternalSettings.RssCss = InternalSettings.WebSiteRootUrl + @"/Feed/rss.css";
                }

            String strDBInfoFeed = ConfigurationManager.AppSettings["ChartedDatabaseInfoFeed"];
            // Only a value that compares equal to "false" turns the charted style off; a missing
            // or different value keeps it on.
            if (mibeDex.RssReporter.Utils.CompareHelper.Compare(strDBInfoFeed, "false") == 0)
                InternalSettings.IEStyleDatabaseInfoFeed = false;
            else
                InternalSettings.IEStyleDatabaseInfoFeed = true;                

            try
                {
                // A missing, non-numeric or over-255 setting makes Byte.Parse throw, and the
                // setting falls back to 0.
                InternalSettings.RssItemGuidAttribute = Byte.Parse(ConfigurationManager.AppSettings["RssItemGuidAttribute"]);
                }
            catch (Exception)
                {
                InternalSettings.RssItemGuidAttribute = 0;
                }
            }
        #endregion
        }
    }
