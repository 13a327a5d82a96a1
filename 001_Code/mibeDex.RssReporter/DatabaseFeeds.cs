/*
 * Turns two kinds of database content into RSS items for the shared feed writer: the rows of a
 * user-defined query, and the files and latest backup of one database. Both classes connect
 * through the base Connect to their own database. They fill the list that CreateFeed passes in and
 * HTML-encode each database value they put into a description. Their UrlParameters carry the query
 * or database id that ReporterManager.CreateFeed uses to find the same feed again.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using mibeDex.RssReporter.Utils;

namespace mibeDex.RssReporter
    {
    //The rows of an ad-hoc query as a feed
    public class DynamicQueryFeed : RssFeed
        {
        #region Fields
        private readonly DynamicQuery query;
        #endregion

        #region Properties
        public String QueryId
            {
            get { return query.QueryId; }
            }

        public override String Name
            {
            get { return query.Name; }
            }

        public override String Description
            {
            get { return query.Description; }
            }

        public override FeedCategory Category
            {
            get { return FeedCategory.DynamicQuery; }
            }

        protected override String UrlParameters
            {
            // Appended to the base Url; ReporterManager.CreateFeed matches queryid against QueryId
            // in its "query" case.
            get { return "&feed=query&queryid=" + query.QueryId; }
            }
        #endregion

        #region Methods
        /// <summary>
        /// The server comes from the query's database, so Connect reaches the instance that holds
        /// it.
        /// </summary>
        internal DynamicQueryFeed(UserProfile profile, DynamicQuery query) : base(profile, query.Database.Server)
            {
            this.query = query;
            }

        /// <summary>
        /// Scans the column names in order and returns the first match. A null or empty field never
        /// matches, so it gives -1.
        /// </summary>
        private static Int32 FieldIndex(SqlDataReader reader, String field)
            {
            for (Int32 i = 0; i < reader.FieldCount; i++)
                {
                if (!String.IsNullOrEmpty(field) && CompareHelper.Compare(reader.GetName(i), field) == 0)
                    return i;
                }
            return -1;
            }

        internal override void ReadItems(List<RssItem> items)
            {
            using (SqlConnection connection = Connect(query.Database.Name))
            using (SqlCommand command = new SqlCommand(query.Definition, connection))
            using (SqlDataReader reader = command.ExecuteReader())
                {
                // When no title column is set or found, -1 becomes 0, so the first column titles
                // each item.
                Int32 titleIndex = Math.Max(FieldIndex(reader, query.TitleField), 0);
                // Stays -1 when no column matches, and then no item gets its own link.
                Int32 linkIndex = FieldIndex(reader, query.TitleLinkField);
                // A negative MaxRecords (the default -1) means no limit. The count is checked
                // before Read, so no extra row is fetched once the limit is reached; the list
                // starts empty, so its count equals the rows read.
                while ((query.MaxRecords < 0 || items.Count < query.MaxRecords) && reader.Read())
                    {
                    StringBuilder description = new StringBuilder();
                    for (Int32 i = 0; i < reader.FieldCount; i++)
                        {
                        // DisplayFlag is the number of columns per line. With DisplayFlag 3 and
                        // five columns, i = 3 gives "<br/>" and the others ", ", so the output is
                        // "A, B, C<br/>D, E". The default of 1 puts each column on its own line.
                        if (i > 0)
                            description.Append(i % query.DisplayFlag == 0 ? "<br/>" : ", ");
                        if (query.IncludeFieldNames)
                            description.Append(HttpUtility.HtmlEncode(reader.GetName(i)) + ": ");
                        description.Append(HttpUtility.HtmlEncode(Convert.ToString(reader.GetValue(i))));
                        }
                    // The key is the row's position, so guids run Url#0, Url#1 and so on. Rows
                    // carry no date, so the read time is used.
                    RssItem item = NewItem(Convert.ToString(reader.GetValue(titleIndex)), description.ToString(), DateTime.Now, items.Count.ToString());
                    // A null link cell leaves Link as the feed Url that NewItem set.
                    if (linkIndex >= 0 && !reader.IsDBNull(linkIndex))
                        item.Link = Convert.ToString(reader.GetValue(linkIndex));
                    items.Add(item);
                    }
                }
            }
        #endregion
        }

    //The files and the last backup of a database as a feed
    public class DatabaseInfoFeed : RssFeed
        {
        #region Constants
        /// <summary>
        /// Read by position below: 0 name, 1 path, 2 size, 3 maxsize, 4 growth.
        /// </summary>
        private const String SqlFiles = "SELECT name, filename, size, maxsize, growth FROM dbo.sysfiles ORDER BY fileid";
        /// <summary>
        /// Newest first, so row 0 is the latest backup; the database name goes in as a parameter.
        /// </summary>
        private const String SqlBackups = "SELECT type, backup_finish_date FROM msdb.dbo.backupset WHERE database_name = @name ORDER BY backup_finish_date DESC";
        #endregion

        #region Fields
        private readonly SQLDatabase database;
        #endregion

        #region Properties
        public String DatabaseId
            {
            get { return database.DatabaseId; }
            }

        public override String Name
            {
            get { return "Database " + database.Name; }
            }

        public override String Description
            {
            get { return "Files and last backup of the database " + database.Name; }
            }

        public override FeedCategory Category
            {
            get { return FeedCategory.DatabaseInfo; }
            }

        protected override String UrlParameters
            {
            get { return "&feed=dbinfo&dbid=" + database.DatabaseId; }
            }
        #endregion

        #region Methods
        internal DatabaseInfoFeed(UserProfile profile, SQLDatabase database) : base(profile, database.Server)
            {
            this.database = database;
            }

        //Pages of 8 KB as megabytes
        private static String Megabytes(Object pages)
            {
            // Example: 1280 pages × 8 / 1024 = 10 → "10 MB"; 100 pages → 0.78125 → "0.78 MB".
            return (Convert.ToInt64(pages) * 8 / 1024.0).ToString("0.##") + " MB";
            }

        internal override void ReadItems(List<RssItem> items)
            {
            // Opens the database itself, because dbo.sysfiles lists the files of the current
            // database; msdb is reached by its three-part name.
            using (SqlConnection connection = Connect(database.Name))
                {
                List<Object[]> files = Read(connection, SqlFiles, null, null);
                // Read disposes each reader before returning, so both statements can run in turn
                // on one connection.
                List<Object[]> backups = Read(connection, SqlBackups, "@name", database.Name);
                // Starts at 1 so the percentage below never divides by zero when there are no
                // files or every size is 0.
                Int64 largest = 1;
                foreach (Object[] file in files)
                    largest = Math.Max(largest, Convert.ToInt64(file[2]));
                foreach (Object[] file in files)
                    {
                    String description = "File: " + HttpUtility.HtmlEncode(file[1]) + "<br/>Size: " + Megabytes(file[2])
                        + "<br/>Max size: " + (Convert.ToInt64(file[3]) < 0 ? "unlimited" : Megabytes(file[3])) + "<br/>Growth: " + Megabytes(file[4]);
                    // The bar width is the file size as a whole percent of the largest file: sizes
                    // 3000 and 1000 give 100% and 33%.
                    if (InternalSettings.IEStyleDatabaseInfoFeed)
                        description += "<div style=\"width:300px;border:1px solid #999\"><div style=\"width:" + Convert.ToInt64(file[2]) * 100 / largest
                            + "%;height:12px;background-color:#369\"></div></div>";
                    // The logical file name is the key, so a file keeps the same guid from one
                    // refresh to the next.
                    items.Add(NewItem(file[0] + ": " + Megabytes(file[2]), description, DateTime.Now, file[0].ToString()));
                    }
                // The backup item always comes last with key "backup"; with no backup rows it has
                // no pubDate.
                if (backups.Count == 0)
                    items.Add(NewItem("No backup of " + database.Name, "The database has never been backed up.", null, "backup"));
                else
                    items.Add(NewItem("Last backup of " + database.Name + ": " + ((DateTime)backups[0][1]).ToString("yyyy-MM-dd HH:mm"), "Type: " + backups[0][0], (DateTime)backups[0][1], "backup"));
                }
            }
        #endregion
        }
    }
