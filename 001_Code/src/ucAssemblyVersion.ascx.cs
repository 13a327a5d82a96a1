/*
 * Shows the version reported by AssemblyInfo on first load; on postback the label keeps its text
 * from view state.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using mibeDex.RssReporter;

public partial class ucAssemblyVersion : System.Web.UI.UserControl
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (IsPostBack) return;
        AssemblyInfo info = new AssemblyInfo();
        this.lblVersion.Text = "Version: " + info.Version;
    }
}
