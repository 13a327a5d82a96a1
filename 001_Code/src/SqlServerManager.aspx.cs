/*
 * Lets a signed-in user add a SQL Server to their profile. Page_Load resolves the user and clears
 * the saved tab and server, so no server is selected while this page is open. The add button
 * checks the form, adds a job server with Windows or SQL login credentials, and saves the profile
 * and session. It then hands off to ProfileWorker to show the new server.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using mibeDex.RssReporter;

using RssReporter.Code;

public class SqlServerManager : RssPage
    {
    #region Constants
    #endregion

    #region Xml-Node-Attributes
    #endregion

    #region Fields
    #region -> Web Controls
    protected TextBox txtServer;
    protected TextBox txtServerFriendlyName;
    protected Button btnNewServer;
    #endregion
    private String userId;
    #endregion

    #region Properties
    public Profile Master
        {
        get { return (Profile)base.Master; }
        }
    #endregion

    #region Methods
    #endregion

    #region Events
    #region -> Page Events
    protected void Page_Load(object sender, EventArgs e)
        {
        userId = Request.QueryString["userid"];
        if (String.IsNullOrEmpty(userId))
            Response.Redirect("UserAdmin.aspx");
        
        if (SessionHelper.GetUser() == null)
            //Without a signed-in user, InitSession sends the visitor to sign in
            SessionHelper.InitSession(userId);
        // The id used in later redirects is taken from the session user, not from the query
        // string.
        userId = SessionHelper.GetUser().UserId;

        SessionHelper.SaveSelectedTabIndex(-1);
        SessionHelper.SaveSqlServerId(null);
        }
    #endregion

    #region -> Controls Events
    protected void btnAddServer_Click(object sender, EventArgs e)
        {
        mibeDex.RssReporter.UserProfile uProfile;
        JobServer jobServer = null;
        String strLogin = "";
        String strPsw = "";
        String strError = "";

        try
            {
            uProfile = SessionHelper.GetUserProfile();
            if (uProfile != null)
                {
                // Errors collect as HTML lines and are shown together through the master page.
                if (txtServer.Text.Trim() == String.Empty)
                    strError += "- Missing SQL Server instance.<br/>" ;

                // The login fields and the authentication choice are read from the raw form post,
                // not from server controls.
                if (Request.Form["txtLogin"] != null)
                    strLogin = Request.Form["txtLogin"].Trim();

                if (Request.Form["txtPassword"] != null)
                    strPsw = Request.Form["txtPassword"].Trim(); 

                // A username is required only when the selected authentication type isn't
                // "winAuth".
                if (mibeDex.RssReporter.Utils.CompareHelper.Compare(Request.Form["cmbAuthType"], "winAuth") != 0 && String.IsNullOrEmpty(strLogin))
                    strError += "- Missing SQL Server username.<br/>";

                if (strError != "")
                    {
                    strError = "Failed to add the SQL Server due to the following error(s):<br/>" + strError;
                    Master.ProcessError = strError;
                    return;
                    }

                if (mibeDex.RssReporter.Utils.CompareHelper.Compare(Request.Form["cmbAuthType"], "winAuth") == 0)
                    jobServer = uProfile.AddJobServer(txtServer.Text.Trim(), txtServerFriendlyName.Text.Trim(), false);
                else
                    jobServer = uProfile.AddJobServer(txtServer.Text.Trim(), txtServerFriendlyName.Text.Trim(), strLogin, strPsw, false);

                // A null job server means nothing was added, so nothing is saved.
                if (jobServer != null)
                    {
                    uProfile.SaveUser();
                    uProfile.Save();
                    SessionHelper.SaveUserProfile(uProfile);
                    SessionHelper.SaveSqlServerId(jobServer.Server.ServerId);
                    }
                }
            }
        catch (ReporterException rptEx)
            {
            Master.ProcessError = rptEx.Message + "<br/><br/>";
            return;
            }
        catch (Exception ex)
            {
            Master.ProcessError = "Failed to perform the requested operation. <br />" + ex.Message + "<br />";
            return;
            }
        // The redirects come after the try block, so the request end they cause isn't handled as
        // an error by the catch blocks. Without a new server, ProfileWorker is opened with no
        // action.
        if (jobServer != null)
            Response.Redirect("ProfileWorker.aspx?action=display&userid=" + userId + "&serverid=" + jobServer.Server.ServerId);
        else
            Response.Redirect("ProfileWorker.aspx?userid=" + userId);
        }
    #endregion
    #endregion
    
    }
