/*
 * Defines the common feed contract and the base class that turns items read from SQL Server into
 * an RSS 2.0 string. A derived feed supplies its name, description, category and URL parameters,
 * plus a ReadItems that fills a list. CreateFeed calls ReadItems; if that throws, it swaps any
 * partial result for one error item, then writes the channel and items. Url joins the site root,
 * user id, server id and the derived parameters, and NewItem builds each item's link and guid from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;

namespace mibeDex.RssReporter
    {
    public enum FeedCategory { Jobs, JobHistory, DynamicQuery, DatabaseInfo }

    public interface IFeed
        {
        String Name { get; }
        String Description { get; }
        String Url { get; }
        FeedCategory Category { get; }
        String CreateFeed();
        }

    //One RSS item of a feed
    internal class RssItem
        {
        /// <summary>
        /// Description holds HTML; the XML writer escapes it as element text.
        /// </summary>
        internal String Title, Link, Description, Guid;
        /// <summary>
        /// Null leaves out the pubDate element.
        /// </summary>
        internal DateTime? PubDate;
        }

    //Writes the RSS 2.0 document of a feed whose items are read from a SQL Server
    public abstract class RssFeed : IFeed
        {
        #region Fields
        protected readonly UserProfile profile;
        protected readonly SQLServer server;
        #endregion

        #region Properties
        public abstract String Name { get; }
        public abstract String Description { get; }
        public abstract FeedCategory Category { get; }
        protected abstract String UrlParameters { get; }

        public String Url
            {
            // For root R, user u1, server s1 and the jobs feed this gives
            // R/FeedManager.aspx?intid=u1&serverid=s1&feed=jobs.
            get { return InternalSettings.WebSiteRootUrl + "/FeedManager.aspx?intid=" + profile.UserId + "&serverid=" + server.ServerId + UrlParameters; }
            }
        #endregion

        #region Methods
        protected RssFeed(UserProfile profile, SQLServer server)
            {
            this.profile = profile;
            this.server = server;
            }

        internal abstract void ReadItems(List<RssItem> items);

        /// <summary>
        /// Any failure to connect is rethrown as ReporterException naming the instance, which
        /// CreateFeed turns into an error item.
        /// </summary>
        protected SqlConnection Connect(String database)
            {
            try
                {
                return server.OpenConnection(database);
                }
            catch (Exception ex)
                {
                throw new ReporterException("The SQL Server " + server.InstanceName + " can't be reached: " + SQLServer.ErrorMessage(ex));
                }
            }

        //All rows of a statement, with one optional parameter
        protected static List<Object[]> Read(SqlConnection connection, String sql, String parameterName, Object value)
            {
            List<Object[]> rows = new List<Object[]>();
            using (SqlCommand command = new SqlCommand(sql, connection))
                {
                // A null name means the statement runs with no parameter.
                if (parameterName != null)
                    command.Parameters.AddWithValue(parameterName, value);
                using (SqlDataReader reader = command.ExecuteReader())
                    {
                    while (reader.Read())
                        {
                        // A new array per row, so each stored row keeps its own values; GetValues
                        // puts DBNull in null columns.
                        Object[] row = new Object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                        }
                    }
                }
            return rows;
            }

        internal RssItem NewItem(String title, String description, DateTime? pubDate, String key)
            {
            // The key makes the guid unique within the feed, while the link is always the feed
            // Url.
            return new RssItem { Title = title, Link = Url, Description = description, PubDate = pubDate, Guid = Url + "#" + key };
            }

        public String CreateFeed()
            {
            List<RssItem> items = new List<RssItem>();
            try
                {
                ReadItems(items);
                }
            catch (Exception ex)
                {
                String message = SQLServer.ErrorMessage(ex);
                // Drops items added before the failure, so the feed shows only the error.
                items.Clear();
                // The title stays plain text, while the description is encoded because
                // descriptions are read as HTML.
                items.Add(NewItem(message, HttpUtility.HtmlEncode(message), DateTime.Now, "error"));
                }

            MemoryStream stream = new MemoryStream();
            // UTF-8 without a byte order mark, so the string decoded below does not start with a
            // stray marker character.
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                {
                writer.WriteStartDocument();
                if (!String.IsNullOrEmpty(InternalSettings.RssStylesheet))
                    writer.WriteProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"" + InternalSettings.RssStylesheet + "\"");
                if (!String.IsNullOrEmpty(InternalSettings.RssCss))
                    writer.WriteProcessingInstruction("xml-stylesheet", "type=\"text/css\" href=\"" + InternalSettings.RssCss + "\"");
                writer.WriteStartElement("rss");
                writer.WriteAttributeString("version", "2.0");
                writer.WriteStartElement("channel");
                // Prefers FriendlyName and falls back to InstanceName when it is null or empty.
                writer.WriteElementString("title", (String.IsNullOrEmpty(server.FriendlyName) ? server.InstanceName : server.FriendlyName) + ": " + Name);
                writer.WriteElementString("link", Url);
                writer.WriteElementString("description", Description);
                foreach (RssItem item in items)
                    {
                    writer.WriteStartElement("item");
                    writer.WriteElementString("title", item.Title);
                    writer.WriteElementString("link", item.Link);
                    writer.WriteElementString("description", item.Description);
                    if (item.PubDate.HasValue)
                        writer.WriteElementString("pubDate", item.PubDate.Value.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture));
                    writer.WriteStartElement("guid");
                    // 1 writes isPermaLink="true", 2 writes "false", and any other value leaves
                    // the attribute out.
                    if (InternalSettings.RssItemGuidAttribute == 1)
                        writer.WriteAttributeString("isPermaLink", "true");
                    else if (InternalSettings.RssItemGuidAttribute == 2)
                        writer.WriteAttributeString("isPermaLink", "false");
                    writer.WriteString(item.Guid);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    }
                // WriteEndDocument also closes the rss and channel elements that are still open.
                writer.WriteEndDocument();
                }
            // Read after the writer is disposed, so all output has been flushed into the stream.
            return Encoding.UTF8.GetString(stream.ToArray());
            }
        #endregion
        }
    }
