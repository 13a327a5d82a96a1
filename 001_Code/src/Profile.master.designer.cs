// Controls of Profile.master that its code-behind uses.
using System.Web.UI.WebControls;

public partial class Profile
{
    protected Label lblUser, lblError;
    protected HyperLink lnkAddServer, lnkJobFeedPreferences, lnkQueryPreferences, lnkDbInfoFeed;
}
