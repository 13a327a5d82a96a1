// Controls of DbInfoFeeds.ascx that its code-behind uses.
using System.Web.UI.WebControls;

public partial class DbInfoFeeds
{
    protected Table tblFeeds;
}
