/*
 * Process-wide settings read by the feed and storage code. WebRootFolder falls back to the ASP.NET
 * application path until it is set.
 */
using System;
using System.Web;

namespace mibeDex.RssReporter
    {
    public static class InternalSettings
        {
        #region Fields
        private static String webRootFolder;
        #endregion

        #region Properties
        public static String WebRootFolder
            {
            get { return webRootFolder ?? HttpRuntime.AppDomainAppPath; }
            set { webRootFolder = value; }
            }

        public static String WebSiteRootUrl { get; set; }
        public static String RssStylesheet { get; set; }
        public static String RssCss { get; set; }
        public static Boolean IEStyleDatabaseInfoFeed { get; set; } = true;
        /// <summary>
        /// 0 leaves isPermaLink off each guid; 1 writes true and 2 writes false.
        /// </summary>
        public static Byte RssItemGuidAttribute { get; set; }
        #endregion
        }
    }
