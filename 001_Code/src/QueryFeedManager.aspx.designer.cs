// Controls of QueryFeedManager.aspx that its code-behind uses.
using System.Web.UI.WebControls;

public partial class QueryFeedManager
{
    protected Panel panMain;
    protected DropDownList lstDatabases, lstFieldsPerRow;
    protected TextBox txtName, txtDescription, txtDefinition, txtMaxRec, txtItemTitleField, txtTitelUrlField;
    protected CheckBox chkIncludeColumnNames;
    protected Button btnNewQuery, btnSaveChanges;
    protected ucDynamicQueryFeeds ucFeeds;
}
