/*
 * Wraps a SQLServer together with a user id for binding in server-list markup. Each property
 * computes a label, link, script or CSS class from the server every time it is read. Offline
 * servers get " (Offline)" on their labels and the offlineServer class. The server whose id is
 * stored in session gets the selectedCell class.
 */
using System;
using mibeDex.RssReporter;
using mibeDex.RssReporter.Utils;

namespace RssReporter.Code
{
    public class SQLServerWeb
    {
        private string userId;
        private SQLServer server;

        public SQLServerWeb(string userId, SQLServer server)
        {
            this.userId = userId;
            this.server = server;
        }

        public string InstanceName
        {
            get
            {
                return server.InstanceName;
            }
        }

        public string ToolTip
        {
            get
            {
                return server.InstanceName + (server.IsOffline() ? " (Offline)" : "");
            }
        }

        /// <summary>
        /// The friendly name is preferred and the instance name is the fallback. For example,
        /// friendly name "Prod" on an offline server gives "Prod (Offline)".
        /// </summary>
        public string DisplayName
        {
            get
            {
                string suffix =
                    server.IsOffline() ? " (Offline)" : "";
                if (String.IsNullOrEmpty(server.FriendlyName))
                {
                    return server.InstanceName + suffix;
                }
                else
                {
                    return server.FriendlyName + suffix;
                }
            }
        }

        public string ServerId
        {
            get
            {
                return server.ServerId;
            }
        }

        public string UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }

        /// <summary>
        /// Link to ProfileWorker.aspx with action upgpref for this user and server.
        /// </summary>
        public string PostBackUrl
        {
            get
            {
                return "ProfileWorker.aspx?action=upgpref&userid=" + userId +
                                        "&serverid=" + server.ServerId;
            }
        }

        public string OnMouseOver
        {
            get
            {
                // The instance name goes through FormatForJavascript before being placed inside
                // the single-quoted script string.
                return "javascript:window.status='" + FormatHelper.FormatForJavascript(server.InstanceName) + "'; return true;";
            }
        }

        public string OnMouseOut
        {
            get
            {
                return "javascript:window.status=''; return true;";
            }
        }

        /// <summary>
        /// Compares this server's id with the one saved in session; when no id is stored, the
        /// result is "".
        /// </summary>
        public string SelectedStylesheetClass
        {
            get
            {
                string sqlServerId = SessionHelper.GetSqlServerId();
                if (!String.IsNullOrEmpty(sqlServerId) && CompareHelper.Compare(server.ServerId, sqlServerId) == 0)
                {
                    return "class='selectedCell'";
                }
                else
                {
                    return "";
                }
            }
        }

        public string OfflineStylesheetClass
        {
            get
            {
                if (server.IsOffline())
                {
                    return "offlineServer";
                }
                else
                {
                    return "";
                }
            }
        }
    }
}
