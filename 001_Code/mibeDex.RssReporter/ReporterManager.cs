/*
 * Loads and saves the user list in App_Data/Users.xml, builds a user's profile, and turns a feed
 * request back into a feed object. A user's servers live under their element in the users
 * document, while feed settings live in App_Data/Profiles/<userId>.xml; GetProfile combines both.
 * The static CreateFeed serves a feed request. It loads the users, reads the profile without
 * connecting for databases, and finds the feed by the URL parameters that RssFeed.Url writes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using mibeDex.RssReporter.Utils;

namespace mibeDex.RssReporter
    {
    public class ReporterManager
        {
        #region Constants
        private const String UsersFile = "Users.xml";
        private const String ProfilesFolder = "Profiles";
        #endregion

        #region Xml-Node-Attributes
        private const String NodeUsers = "Users";
        #endregion

        #region Fields
        /// <summary>
        /// Kept after loading; SaveUsers writes each user back into it before saving the file.
        /// </summary>
        private XmlDocument usersDoc = new XmlDocument();
        private List<User> users = new List<User>();
        #endregion

        #region Methods
        /// <summary>
        /// Without loadUsers or an existing file, starts from an empty Users root; each User
        /// element found becomes a User.
        /// </summary>
        public ReporterManager(Boolean loadUsers)
            {
            String path = DataPath(UsersFile);
            if (loadUsers && File.Exists(path))
                usersDoc.Load(path);
            else
                usersDoc.AppendChild(usersDoc.CreateElement(NodeUsers));
            foreach (XmlElement node in usersDoc.DocumentElement.SelectNodes(User.NodeUser))
                users.Add(new User(node));
            }

        //A file under App_Data, whose folder is created when missing
        internal static String DataPath(String fileName)
            {
            String path = Path.Combine(InternalSettings.WebRootFolder, "App_Data", fileName);
            // Takes the folder of the full path, so a subfolder such as Profiles is created too.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
            }

        internal static String ProfilePath(String userId)
            {
            // User id u1 gives App_Data/Profiles/u1.xml under the web root.
            return DataPath(Path.Combine(ProfilesFolder, userId + ".xml"));
            }

        public User GetUserById(String userId)
            {
            // Ids are compared with ordinal ==, unlike GetUserByName, which uses
            // CompareHelper.Compare.
            return users.Find(user => user.UserId == userId);
            }

        public User GetUserByName(String userName)
            {
            return users.Find(user => CompareHelper.Compare(user.UserName, userName) == 0);
            }

        public User AddUser(String userName, String fullName, String password)
            {
            // A null or empty name throws ReporterException. The new user stays in memory only
            // until SaveUsers runs.
            if (String.IsNullOrEmpty(userName))
                throw new ReporterException("The user name is required.");
            User user = new User(userName, fullName);
            user.Password = password;
            users.Add(user);
            return user;
            }

        public void SaveUsers()
            {
            foreach (User user in users)
                user.WriteTo(usersDoc);
            usersDoc.Save(DataPath(UsersFile));
            }

        //Reads the user's servers (and their databases when readDatabases) and feed preferences;
        //a user with no profile file gets a new one when createNew, else null
        public UserProfile GetProfile(String userId, Boolean readDatabases, Boolean createNew)
            {
            User user = GetUserById(userId);
            String path = ProfilePath(userId);
            // An unknown user gives null. A missing profile file also gives null unless createNew
            // is set.
            if (user == null || (!createNew && !File.Exists(path)))
                return null;

            UserProfile profile = new UserProfile(userId);
            foreach (XmlElement node in user.Node.SelectNodes(SQLServer.NodeSqlServer))
                {
                SQLServer server = SQLServer.FromXml(node);
                if (readDatabases)
                    {
                    try
                        {
                        // A failure here is logged and the server is still added, so one
                        // unreachable server does not hide the others.
                        server.ReadDatabases();
                        }
                    catch (Exception ex)
                        {
                        new ExceptionLog().WriteLine(ex.Message);
                        }
                    }
                profile.SqlServerContainer.SQLServers.Add(server);
                profile.JobServerContainer.Servers.Add(new JobServer(server));
                }
            // With createNew and no file, the profile keeps the values it was built with.
            if (File.Exists(path))
                {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                profile.Load(doc);
                }
            return profile;
            }

        //The feed that a feed URL names, or null
        public static IFeed CreateFeed(String feedId, NameValueCollection parameters)
            {
            // feedId is used as the user id. With createNew false, a user without a profile file
            // gets null, and no databases are read.
            UserProfile profile = new ReporterManager(true).GetProfile(feedId, false, false);
            String serverId = parameters["serverid"];
            if (profile == null)
                return null;
            switch (parameters["feed"])
                {
                case "jobs":
                    // Find gives null when the server has no feed of that category.
                    return profile.GetJobFeeds(serverId).Find(feed => feed.Category == FeedCategory.Jobs);
                case "history":
                    return profile.GetJobFeeds(serverId).Find(feed => feed.Category == FeedCategory.JobHistory);
                case "query":
                    return profile.GetDynamicQueryFeeds(serverId).Find(feed => feed.QueryId == parameters["queryid"]);
                case "dbinfo":
                    return profile.GetDatabaseInfoFeeds(serverId).Find(feed => feed.DatabaseId == parameters["dbid"]);
                }
            // A missing or unknown feed parameter gives null.
            return null;
            }
        #endregion
        }
    }
