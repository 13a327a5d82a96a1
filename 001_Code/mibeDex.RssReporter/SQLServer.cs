/*
 * Describes a SQL Server instance a user has registered: its connection settings, whether it could
 * be reached, and the databases read from it. It also holds lookup containers for servers,
 * databases and job servers. UserProfile creates a SQLServer and calls ReadDatabases, which opens
 * a connection through OpenConnection and fills the DatabaseContainer with SQLDatabase entries
 * whose ids are built from the server id. ToXml and FromXml carry the settings and the server id
 * through the user's XML element, but not the database list, so a loaded server has no databases
 * until ReadDatabases runs again. Id and name lookups ignore case, while job servers are found by
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml;
using mibeDex.RssReporter.Utils;

namespace mibeDex.RssReporter
    {
    public class SQLServer
        {
        #region Xml-Node-Attributes
        internal const String NodeSqlServer = "SqlServer";
        private const String AttrId = "id";
        private const String AttrInstance = "instance";
        private const String AttrFriendlyName = "friendlyName";
        private const String AttrWindowsAuth = "windowsAuth";
        private const String AttrLogin = "login";
        private const String AttrPassword = "password";
        private const String AttrAgent = "agent";
        #endregion

        #region Fields
        private Boolean windowsAuthentication;
        private String login;
        private String password;
        private Boolean agent;
        /// <summary>
        /// Starts false, so a server that was never read reports itself online. ReadDatabases sets
        /// it true before connecting and back to false only after the whole list has been read.
        /// </summary>
        private Boolean offline;
        private DatabaseContainer databases = new DatabaseContainer();
        #endregion

        #region Properties
        public String ServerId { get; private set; }
        public String InstanceName { get; private set; }
        public String FriendlyName { get; private set; }
        public DatabaseContainer DatabaseContainer
            {
            get { return databases; }
            }
        #endregion

        #region Methods
        internal SQLServer(String instanceName, String friendlyName, Boolean windowsAuthentication, String login, String password, Boolean agent)
            {
            // A fresh GUID is made on each construction. FromXml replaces it with the saved id,
            // which keeps database ids and the profile's serverId references valid across loads.
            ServerId = Guid.NewGuid().ToString();
            InstanceName = instanceName;
            FriendlyName = friendlyName;
            this.windowsAuthentication = windowsAuthentication;
            this.login = login;
            this.password = password;
            this.agent = agent;
            }

        public Boolean IsOffline()
            {
            return offline;
            }

        public Boolean IsAgentServer()
            {
            return agent;
            }

        internal SqlConnection OpenConnection(String database)
            {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = InstanceName;
            // With a null or empty name no InitialCatalog is set, so the connection opens in the
            // login's default database; ReadDatabases relies on this.
            if (!String.IsNullOrEmpty(database))
                builder.InitialCatalog = database;
            // Windows authentication uses the process identity and ignores the stored login and
            // password.
            if (windowsAuthentication)
                builder.IntegratedSecurity = true;
            else
                {
                builder.UserID = login;
                builder.Password = password;
                }
            // Open throws if the server can't be reached. The caller owns the returned open
            // connection and must dispose it.
            SqlConnection connection = new SqlConnection(builder.ConnectionString);
            connection.Open();
            return connection;
            }

        //The first line of an error, as Mono's SqlClient repeats SQL Server's message
        internal static String ErrorMessage(Exception ex)
            {
            // For example, a message "Login failed." followed by a carriage return, a line feed
            // and more text yields "Login failed.", because Trim drops the carriage return left in
            // front of the split point.
            return ex.Message.Split('\n')[0].Trim();
            }

        //Reads the server's databases; a server that can't be reached is marked offline and has none
        internal void ReadDatabases()
            {
            // Clearing first means a failed read leaves the server with no databases rather than a
            // stale list.
            databases.Databases.Clear();
            // Set before connecting, so an exception from OpenConnection or the query leaves the
            // flag true. The exception still reaches the caller.
            offline = true;
            using (SqlConnection connection = OpenConnection(null))
            using (SqlCommand command = new SqlCommand("SELECT name, dbid FROM master.dbo.sysdatabases ORDER BY dbid", connection))
            using (SqlDataReader reader = command.ExecuteReader())
                {
                while (reader.Read())
                    databases.Databases.Add(new SQLDatabase(this, ServerId + "-" + reader["dbid"], reader.GetString(0)));
                }
            offline = false;
            }

        internal XmlElement ToXml(XmlDocument doc)
            {
            XmlElement node = doc.CreateElement(NodeSqlServer);
            node.SetAttribute(AttrId, ServerId);
            node.SetAttribute(AttrInstance, InstanceName);
            node.SetAttribute(AttrFriendlyName, FriendlyName);
            // Booleans are written as "True" or "False", which Boolean.Parse in FromXml reads
            // back.
            node.SetAttribute(AttrWindowsAuth, windowsAuthentication.ToString());
            node.SetAttribute(AttrLogin, login);
            node.SetAttribute(AttrPassword, password);
            node.SetAttribute(AttrAgent, agent.ToString());
            return node;
            }

        internal static SQLServer FromXml(XmlElement node)
            {
            // A missing windowsAuth or agent attribute comes back as an empty string, and
            // Boolean.Parse throws FormatException on it.
            SQLServer server = new SQLServer(node.GetAttribute(AttrInstance), node.GetAttribute(AttrFriendlyName),
                Boolean.Parse(node.GetAttribute(AttrWindowsAuth)), node.GetAttribute(AttrLogin), node.GetAttribute(AttrPassword),
                Boolean.Parse(node.GetAttribute(AttrAgent)));
            // Overwrites the GUID the constructor made, so the server keeps the id that saved
            // profiles refer to.
            server.ServerId = node.GetAttribute(AttrId);
            return server;
            }
        #endregion
        }

    public class SQLDatabase
        {
        #region Properties
        public String DatabaseId { get; private set; }
        public String Name { get; private set; }
        public SQLServer Server { get; private set; }
        #endregion

        #region Methods
        internal SQLDatabase(SQLServer server, String databaseId, String name)
            {
            Server = server;
            DatabaseId = databaseId;
            Name = name;
            }
        #endregion
        }

    public class JobServer
        {
        #region Properties
        public SQLServer Server { get; private set; }
        public ConfigurationInfo ServerConfiguration { get; set; }
        #endregion

        #region Methods
        internal JobServer(SQLServer server)
            {
            Server = server;
            }
        #endregion
        }

    public class DatabaseContainer
        {
        #region Properties
        public List<SQLDatabase> Databases { get; private set; } = new List<SQLDatabase>();
        #endregion

        #region Methods
        public SQLDatabase GetElementById(String databaseId)
            {
            // Returns null when no database matches. Ids compare ordinally, ignoring case.
            return Databases.Find(database => CompareHelper.Compare(database.DatabaseId, databaseId) == 0);
            }

        public SQLDatabase GetElementByName(String name)
            {
            return Databases.Find(database => CompareHelper.Compare(database.Name, name) == 0);
            }

        public Boolean Remove(String databaseId)
            {
            // For an unknown id, GetElementById returns null, and List.Remove(null) then returns
            // false without changing the list.
            return Databases.Remove(GetElementById(databaseId));
            }
        #endregion
        }

    public class SqlServerContainer
        {
        #region Properties
        public List<SQLServer> SQLServers { get; private set; } = new List<SQLServer>();
        #endregion

        #region Methods
        public SQLServer GetElementById(String serverId)
            {
            return SQLServers.Find(server => CompareHelper.Compare(server.ServerId, serverId) == 0);
            }
        #endregion
        }

    public class JobServerContainer
        {
        #region Properties
        public List<JobServer> Servers { get; private set; } = new List<JobServer>();
        #endregion

        #region Methods
        public JobServer GetElementBySqlServer(SQLServer server)
            {
            // Compares references, so only the very same SQLServer object matches. A null server
            // matches no job server whose Server is set.
            return Servers.Find(jobServer => jobServer.Server == server);
            }
        #endregion
        }
    }
