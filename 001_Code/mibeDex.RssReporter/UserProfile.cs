/*
 * Holds one user's reporting setup: the registered SQL Servers, a job server for each, dynamic
 * queries, databases chosen for information feeds, and default and per-server job feed
 * configuration. AddJobServer connects and reads a server's databases before anything is stored.
 * RemoveSqlServer drops every job server, query and info-feed database tied to the removed server.
 * Persistence is split: SaveUser writes the server list into the user's element of Users.xml,
 * while Save writes the feed preferences to the profile file. Load resolves the profile's serverId
 * references against SqlServerContainer, so the servers must already be in place; entries naming
 * an unknown server are skipped.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using mibeDex.RssReporter.Utils;

namespace mibeDex.RssReporter
    {
    public class UserProfile
        {
        #region Xml-Node-Attributes
        private const String NodeProfile = "Profile";
        private const String NodeJobServer = "JobServer";
        private const String NodeQuery = "Query";
        private const String NodeInfoFeedDatabase = "InfoFeedDatabase";
        private const String AttrId = "id";
        private const String AttrServerId = "serverId";
        private const String AttrDatabaseId = "databaseId";
        private const String AttrDatabaseName = "databaseName";
        private const String AttrName = "name";
        private const String AttrDescription = "description";
        private const String AttrMaxRecords = "maxRecords";
        private const String AttrDisplayFlag = "displayFlag";
        private const String AttrTitleField = "titleField";
        private const String AttrTitleLinkField = "titleLinkField";
        private const String AttrIncludeFieldNames = "includeFieldNames";
        #endregion

        #region Properties
        internal String UserId { get; private set; }
        public SqlServerContainer SqlServerContainer { get; private set; } = new SqlServerContainer();
        public JobServerContainer JobServerContainer { get; private set; } = new JobServerContainer();
        public QueryContainer QueryContainer { get; private set; } = new QueryContainer();
        public DatabaseContainer InfoFeedDatabases { get; private set; } = new DatabaseContainer();
        public ConfigurationInfo DefaultConfiguration { get; set; } = new ConfigurationInfo();
        #endregion

        #region Methods
        internal UserProfile(String userId)
            {
            UserId = userId;
            }

        public JobServer AddJobServer(String instanceName, String friendlyName, Boolean agent)
            {
            // Uses Windows authentication, so the login and password are stored empty.
            return AddJobServer(new SQLServer(instanceName, friendlyName, true, "", "", agent));
            }

        public JobServer AddJobServer(String instanceName, String friendlyName, String login, String password, Boolean agent)
            {
            return AddJobServer(new SQLServer(instanceName, friendlyName, false, login, password, agent));
            }

        private JobServer AddJobServer(SQLServer server)
            {
            // Instance names compare ignoring case, so srv\sql and SRV\SQL count as the same
            // instance.
            if (SqlServerContainer.SQLServers.Exists(item => CompareHelper.Compare(item.InstanceName, server.InstanceName) == 0))
                throw new ReporterException("The SQL Server instance " + server.InstanceName + " has already been added.");
            try
                {
                // Reading the databases first means an unreachable server throws here, and nothing
                // is added to either container.
                server.ReadDatabases();
                }
            catch (Exception ex)
                {
                // Only the first line of the driver's message is kept, through
                // SQLServer.ErrorMessage, and the original exception isn't attached as the inner
                // exception.
                throw new ReporterException("Failed to connect to the SQL Server instance " + server.InstanceName + ": " + SQLServer.ErrorMessage(ex));
                }
            SqlServerContainer.SQLServers.Add(server);
            JobServer jobServer = new JobServer(server);
            JobServerContainer.Servers.Add(jobServer);
            return jobServer;
            }

        public Boolean RemoveSqlServer(SQLServer server)
            {
            // SQLServer doesn't override Equals, so List.Remove matches by reference. A return of
            // false means nothing else is touched.
            if (!SqlServerContainer.SQLServers.Remove(server))
                return false;
            JobServerContainer.Servers.RemoveAll(jobServer => jobServer.Server == server);
            // Queries and info-feed databases match on their database's Server reference. Entries
            // that ReadDatabase built for ids the server no longer lists carry the same reference,
            // so they are removed too.
            QueryContainer.Queries.RemoveAll(query => query.Database.Server == server);
            InfoFeedDatabases.Databases.RemoveAll(database => database.Server == server);
            return true;
            }

        public List<IFeed> GetJobFeeds(String serverId)
            {
            List<IFeed> feeds = new List<IFeed>();
            // An unknown serverId gives a null server, which no job server matches, so the list
            // comes back empty.
            JobServer jobServer = JobServerContainer.GetElementBySqlServer(SqlServerContainer.GetElementById(serverId));
            if (jobServer != null)
                {
                // Each job server yields two feeds that differ only in the last JobFeed argument.
                feeds.Add(new JobFeed(this, jobServer, false));
                feeds.Add(new JobFeed(this, jobServer, true));
                }
            return feeds;
            }

        public List<DynamicQueryFeed> GetDynamicQueryFeeds(String serverId)
            {
            return QueryContainer.GetQueries(serverId).ConvertAll(query => new DynamicQueryFeed(this, query));
            }

        public List<DatabaseInfoFeed> GetDatabaseInfoFeeds(String serverId)
            {
            // Server ids compare ignoring case, and databases on other servers are left out.
            return InfoFeedDatabases.Databases.FindAll(database => CompareHelper.Compare(database.Server.ServerId, serverId) == 0)
                .ConvertAll(database => new DatabaseInfoFeed(this, database));
            }

        //Writes the user's SQL Servers into Users.xml
        public void SaveUser()
            {
            ReporterManager manager = new ReporterManager(true);
            // Old SqlServer children of the user's element are removed and the current list is
            // appended, so the element ends up mirroring SqlServerContainer.
            XmlElement node = manager.GetUserById(UserId).Node;
            foreach (XmlNode child in node.SelectNodes(SQLServer.NodeSqlServer))
                node.RemoveChild(child);
            foreach (SQLServer server in SqlServerContainer.SQLServers)
                node.AppendChild(server.ToXml(node.OwnerDocument));
            // Nothing reaches disk until SaveUsers runs.
            manager.SaveUsers();
            }

        //Writes the feed preferences into the profile file
        public void Save()
            {
            // Builds a new document each time, so the profile file is replaced rather than merged.
            XmlDocument doc = new XmlDocument();
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement(NodeProfile));
            root.AppendChild(DefaultConfiguration.ToXml(doc));
            foreach (JobServer jobServer in JobServerContainer.Servers)
                {
                // Job servers without their own configuration get no JobServer element.
                if (jobServer.ServerConfiguration == null)
                    continue;
                XmlElement node = (XmlElement)root.AppendChild(doc.CreateElement(NodeJobServer));
                node.SetAttribute(AttrServerId, jobServer.Server.ServerId);
                node.AppendChild(jobServer.ServerConfiguration.ToXml(doc));
                }
            foreach (DynamicQuery query in QueryContainer.Queries)
                {
                XmlElement node = AppendDatabase(root, NodeQuery, query.Database);
                node.SetAttribute(AttrId, query.QueryId);
                node.SetAttribute(AttrName, query.Name);
                node.SetAttribute(AttrDescription, query.Description);
                node.SetAttribute(AttrMaxRecords, query.MaxRecords.ToString());
                node.SetAttribute(AttrDisplayFlag, query.DisplayFlag.ToString());
                node.SetAttribute(AttrTitleField, query.TitleField);
                node.SetAttribute(AttrTitleLinkField, query.TitleLinkField);
                node.SetAttribute(AttrIncludeFieldNames, query.IncludeFieldNames.ToString());
                // The query text goes into the element body, and Load passes InnerText back to the
                // DynamicQuery constructor.
                node.InnerText = query.Definition;
                }
            foreach (SQLDatabase database in InfoFeedDatabases.Databases)
                AppendDatabase(root, NodeInfoFeedDatabase, database);
            doc.Save(ReporterManager.ProfilePath(UserId));
            }

        private static XmlElement AppendDatabase(XmlElement root, String nodeName, SQLDatabase database)
            {
            XmlElement node = (XmlElement)root.AppendChild(root.OwnerDocument.CreateElement(nodeName));
            node.SetAttribute(AttrServerId, database.Server.ServerId);
            node.SetAttribute(AttrDatabaseId, database.DatabaseId);
            node.SetAttribute(AttrDatabaseName, database.Name);
            return node;
            }

        //The database a node names, on a server of this profile
        private SQLDatabase ReadDatabase(XmlElement node)
            {
            SQLServer server = SqlServerContainer.GetElementById(node.GetAttribute(AttrServerId));
            if (server == null)
                return null;
            // If the server's current list lacks the id, for instance because its databases were
            // never read, a new SQLDatabase is built from the saved id and name so the entry isn't
            // lost.
            return server.DatabaseContainer.GetElementById(node.GetAttribute(AttrDatabaseId))
                ?? new SQLDatabase(server, node.GetAttribute(AttrDatabaseId), node.GetAttribute(AttrDatabaseName));
            }

        internal void Load(XmlDocument doc)
            {
            XmlElement root = doc.DocumentElement;
            DefaultConfiguration = ConfigurationInfo.FromXml((XmlElement)root.SelectSingleNode(ConfigurationInfo.NodeConfiguration));
            foreach (XmlElement node in root.SelectNodes(NodeJobServer))
                {
                // Settings attach only to existing job servers; a serverId that is not in
                // SqlServerContainer is ignored.
                JobServer jobServer = JobServerContainer.GetElementBySqlServer(SqlServerContainer.GetElementById(node.GetAttribute(AttrServerId)));
                if (jobServer != null)
                    jobServer.ServerConfiguration = ConfigurationInfo.FromXml((XmlElement)node.SelectSingleNode(ConfigurationInfo.NodeConfiguration));
                }
            foreach (XmlElement node in root.SelectNodes(NodeQuery))
                {
                SQLDatabase database = ReadDatabase(node);
                if (database == null)
                    continue;
                DynamicQuery query = new DynamicQuery(database, node.InnerText);
                // Keeps the saved QueryId, which feed requests use as queryid.
                query.QueryId = node.GetAttribute(AttrId);
                query.Name = node.GetAttribute(AttrName);
                query.Description = node.GetAttribute(AttrDescription);
                // Int32.Parse and Boolean.Parse throw FormatException on a missing or malformed
                // attribute, and that stops the load at this query.
                query.MaxRecords = Int32.Parse(node.GetAttribute(AttrMaxRecords));
                query.DisplayFlag = Int32.Parse(node.GetAttribute(AttrDisplayFlag));
                query.TitleField = node.GetAttribute(AttrTitleField);
                query.TitleLinkField = node.GetAttribute(AttrTitleLinkField);
                query.IncludeFieldNames = Boolean.Parse(node.GetAttribute(AttrIncludeFieldNames));
                QueryContainer.Queries.Add(query);
                }
            foreach (XmlElement node in root.SelectNodes(NodeInfoFeedDatabase))
                {
                SQLDatabase database = ReadDatabase(node);
                // Entries that can't be resolved are dropped here, so the next Save doesn't write
                // them back.
                if (database != null)
                    InfoFeedDatabases.Databases.Add(database);
                }
            }
        #endregion
        }
    }
