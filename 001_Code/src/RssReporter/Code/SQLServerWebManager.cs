namespace RssReporter.Code
{
    using System;
    using System.Collections.Generic;
    using mibeDex.RssReporter;
    /// <summary>
    /// This class helps creating SQLServerWeb collection given collection of SQLServer
    /// </summary>
    public class SQLServerWebManager
    {
        /// <summary>
        /// Return as list of SQLServerWeb objects populated with values from user.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static List<SQLServerWeb> GetSQLServers(String userId)
        {
            List<SQLServerWeb> serversWeb = new List<SQLServerWeb>();
            
            // A null or empty userId returns null rather than an empty list, so callers must
            // handle null.
            if (string.IsNullOrEmpty(userId))
            {
                return null;
            }
            UserProfile profile = SessionHelper.GetUserProfile();

            // A missing JobServerContainer also returns null, even though only SqlServerContainer
            // is read below.
            if (profile == null || profile.JobServerContainer == null || profile.SqlServerContainer == null)
            {
                return null;
            }

            foreach (SQLServer server in profile.SqlServerContainer.SQLServers)
            {
                // Each entry pairs the given userId with one server, in container order.
                serversWeb.Add(new SQLServerWeb(userId, server));
            }

            return serversWeb;
        }
    }
}
