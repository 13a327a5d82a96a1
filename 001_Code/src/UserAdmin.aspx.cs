/*
 * Sign-in page. The first load clears the session. The continue button looks the user up by name
 * and checks the password. It optionally changes the password when the new password and its
 * confirmation match, then stores the user in the session and redirects to ProfileWorker for
 * first-time setup. Errors stop the flow and are shown in lblError, and exceptions are also
 * logged.
 */
using System;
using System.Data.OleDb;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using mibeDex.RssReporter;

using RssReporter.Code;

public class UserAdmin : RssPage
    {    
    #region Fields
    protected HtmlForm form1;
    protected Label lblError;
    protected TextBox txtUsername;
    protected RequiredFieldValidator valUserName;
    protected TextBox txtPassword;
    protected RequiredFieldValidator valPassword;
    protected TextBox txtNewPassword;
    protected TextBox txtConfNewPassword;
    protected Button btnExisting;
    protected ucFooter footer;
    #endregion

    #region Events
    protected void Page_Load(object sender, EventArgs e)
        {
        if (!IsPostBack)
            SessionHelper.Clear();
        }

    protected void btnContinue_Click(object sender, EventArgs e)
        {
        ReporterManager rptMgr;
        mibeDex.RssReporter.User user = null;
        try
            {
            rptMgr = new ReporterManager(true);
            // The name and passwords are trimmed before the lookup and the comparisons.
            user = rptMgr.GetUserByName(txtUsername.Text.Trim());

            if (user == null)
                {
                lblError.Text = "The specified user does not exist.";
                return;
                }

            if (!user.PasswordValid(txtPassword.Text.Trim()))
                {
                lblError.Text = "The password for the specified user is invalid.";
                return;
                }

            //If a new password has been specified, this means we want to change the 
            //password
            if (txtNewPassword.Text.Trim() != String.Empty)
                {
                if (mibeDex.RssReporter.Utils.CompareHelper.Compare(txtNewPassword.Text.Trim(), txtConfNewPassword.Text.Trim()) != 0)
                    {
                    lblError.Text = "Failed to validate the new password.";
                    return;
                    }
                // The new password is set on the user, and all users are saved through the same
                // manager that loaded them.
                user.Password = txtNewPassword.Text.Trim();
                rptMgr.SaveUsers();
                }

            }
        catch (ReporterException reporterEx)
            {
            ExceptionLog log = new ExceptionLog();
            log.WriteLine(reporterEx);
            lblError.Text = reporterEx.Message;
            return;
            }
        catch (Exception ex)
            {
            ExceptionLog log = new ExceptionLog();
            log.WriteLine(ex);
            lblError.Text = "An error occured while performing this operation: " + ex.Message;
            return;
            }

        //Start user admin publishing
        if (user != null)
            {
            // The redirect comes after the try block, so the request end it causes isn't logged or
            // shown as an error; the user id travels in the query string.
            SessionHelper.SaveUser(user);
            Response.Redirect("ProfileWorker.aspx?action=ftlogin&userid=" + user.UserId);
            }
        }
    #endregion
    }
