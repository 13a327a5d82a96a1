// Controls of DatabaseInfoFeedManager.aspx that its code-behind uses.
using System.Web.UI.WebControls;

public partial class DatabaseInfoFeedManager
{
    protected Panel panMain;
    protected DropDownList lstDatabases;
    protected Button btnSaveChanges;
    protected DbInfoFeeds ucFeeds;
}
