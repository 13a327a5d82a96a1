/*
 * Registers a new account. The first visit clears the session. The button checks that the user
 * name is free and the password matches its confirmation, then adds and saves the user through
 * ReporterManager. The new user is stored in session and the browser is sent to ProfileWorker.aspx
 * with action ftlogin. Failures are logged and shown in lblError.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using mibeDex.RssReporter;
using mibeDex.RssReporter.Utils;
using RssReporter.Code;

public partial class UserAdminNew : RssPage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // Drops any user, profile or selection left in the session before an account is
            // created.
            SessionHelper.Clear();
        }
    }

    protected void btnNewUser_Click(object sender, EventArgs e)
    {
        ReporterManager reporterManager;
        User user = null;
        string username, fullname, password;

        try
        {
            reporterManager = new ReporterManager(true);
            username = txtUsername.Text.Trim();
            fullname = txtFullName.Text.Trim();
            password = txtPassword.Text.Trim();
            if (reporterManager.GetUserByName(username) != null)
            {
                lblError.Text = "The specified user already exists.";
                return;
            }
            // Password and confirmation are compared with CompareHelper after both are trimmed.
            if (CompareHelper.Compare(password, this.txtPassConfirm.Text.Trim()) != 0)
            {
                lblError.Text = "Failed to validate the password.";
                return;
            }
            user = reporterManager.AddUser(username, fullname, password);
            reporterManager.SaveUsers();
        }
        catch (ReporterException rex)
        {
            ExceptionLog log = new ExceptionLog();
            log.WriteLine(rex);
            // A ReporterException's message is shown as it is, while other exceptions get a
            // generic prefix.
            lblError.Text = rex.Message;
            return;
        }
        catch (Exception ex)
        {
            ExceptionLog log = new ExceptionLog();
            log.WriteLine(ex);
            lblError.Text = "An error occured while performing this operation: " + ex.Message;
            return;
        }
        // If AddUser returned null, nothing is stored, nothing is shown, and the page stays as it
        // is.
        if (user != null)
        {
            SessionHelper.SaveUser(user);
            Response.Redirect("ProfileWorker.aspx?action=ftlogin&userid=" + user.UserId);
        }
    }
}
