// Controls of UserAdminNew.aspx that its code-behind uses.
using System.Web.UI.WebControls;

public partial class UserAdminNew
{
    protected TextBox txtUsername, txtFullName, txtPassword, txtPassConfirm;
    protected Label lblError;
}
