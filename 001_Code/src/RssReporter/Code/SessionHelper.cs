/*
 * Gives typed access to the ASP.NET session of the current request, with one key each for the
 * signed-in user, the user's profile, the selected SQL Server id and the selected tab index.
 * Getters return null, or -1 for the tab, when nothing is stored, and cast stored values back to
 * their types. InitSession reloads the user and profile through ReporterManager, but only for the
 * user already held in session.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using mibeDex.RssReporter;

namespace RssReporter.Code
{
    public class SessionHelper
    {
        private static string _uprofile = "uprofile";
        private static string _user = "user";
        private static string _selSqlServerId = "sqlServerId";
        private static string _selTabIdx = "selTabIdx";

        /// <summary>
        /// A failure while clearing is logged by its message only and not rethrown.
        /// </summary>
        public static void Clear()
        {
            try
            {
                HttpContext.Current.Session.Clear();
            }
            catch (Exception ex)
            {
                ExceptionLog log = new ExceptionLog();
                log.WriteLine(ex.Message);
            }
        }

        public static UserProfile GetUserProfile()
        {
            object uProfile = HttpContext.Current.Session[_uprofile];
            if (uProfile == null) return null;
            // Any other type stored under this key would make the cast throw.
            return (UserProfile)uProfile;
        }

        public static void SaveUserProfile(UserProfile uProfile)
        {
            HttpContext.Current.Session[_uprofile] = uProfile;
        }

        public static User GetUser()
        {
            object user = HttpContext.Current.Session[_user];
            if (user == null) return null;
            return (User) user;
        }

        public static void SaveUser(User user)
        {
            HttpContext.Current.Session[_user] = user;
        }

        public static string GetSqlServerId()
        {
            object sqlServerId = HttpContext.Current.Session[_selSqlServerId];
            if (sqlServerId == null) return null;
            return (string)sqlServerId;
        }

        public static void SaveSqlServerId(string sqlServerId)
        {
            HttpContext.Current.Session[_selSqlServerId] = sqlServerId;
        }

        public static int GetSelectedTabIndex()
        {
            object tabIndex = HttpContext.Current.Session[_selTabIdx];
            // -1 means no tab was chosen: Profile then bolds no link and every Tab*Style is empty.
            if (tabIndex == null) return -1;
            return (int)tabIndex;
        }

        public static void SaveSelectedTabIndex(int tabIndex)
        {
            HttpContext.Current.Session[_selTabIdx] = tabIndex;
        }

        public static void InitSession(string userId)
        {
            ReporterManager reporterManager;
            User user = null;
            UserProfile uProfile = null;

            // An empty id loads nothing and leaves the session untouched.
            if (String.IsNullOrEmpty(userId)) return;
            //Only the user who signed in on this session is loaded
            if (GetUser() == null || mibeDex.RssReporter.Utils.CompareHelper.Compare(GetUser().UserId, userId) != 0)
                HttpContext.Current.Response.Redirect("UserAdmin.aspx");
            // Reaching this point requires the session user to match userId, since the redirect
            // above ends the request otherwise.
            reporterManager = new ReporterManager(true);
            user = reporterManager.GetUserById(userId);
            if (user != null)
            {
                SaveUser(user);
                // The profile is stored only when the user is found; if no profile comes back, any
                // earlier one stays in session.
                uProfile = reporterManager.GetProfile(userId, true, true);
                if (uProfile != null)
                {
                    SaveUserProfile(uProfile);
                }
            }
        }
    }
}
