// Controls of ucAssemblyVersion.ascx that its code-behind uses.
using System.Web.UI.WebControls;

public partial class ucAssemblyVersion
{
    protected Label lblVersion;
}
