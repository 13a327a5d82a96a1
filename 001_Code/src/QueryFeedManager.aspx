<%@ Page Language="C#" MasterPageFile="~/Profile.master" AutoEventWireup="true" Inherits="QueryFeedManager" Title="RSS Reporter - Ad-Hoc Query Feeds" %>
<%@ Register TagPrefix="uc" TagName="ucDynamicQueryFeeds" Src="~/ucDynamicQueryFeeds.ascx" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
<asp:Panel ID="panMain" runat="server">
<table>
<tr><td>Database:</td><td><asp:DropDownList ID="lstDatabases" runat="server" /></td></tr>
<tr><td>Name:</td><td><asp:TextBox ID="txtName" runat="server" Columns="50" /></td></tr>
<tr><td>Description:</td><td><asp:TextBox ID="txtDescription" runat="server" Columns="50" /></td></tr>
<tr><td>Query:</td><td><asp:TextBox ID="txtDefinition" runat="server" TextMode="MultiLine" Rows="6" Columns="60" /></td></tr>
<tr><td>Max records:</td><td><asp:TextBox ID="txtMaxRec" runat="server" Columns="5" /> (empty: all)</td></tr>
<tr><td>Fields per line:</td><td><asp:DropDownList ID="lstFieldsPerRow" runat="server" /></td></tr>
<tr><td>Item title field:</td><td><asp:TextBox ID="txtItemTitleField" runat="server" /></td></tr>
<tr><td>Item link field:</td><td><asp:TextBox ID="txtTitelUrlField" runat="server" /></td></tr>
<tr><td></td><td><asp:CheckBox ID="chkIncludeColumnNames" runat="server" Text="Include column names" /></td></tr>
<tr><td></td><td><asp:Button ID="btnNewQuery" runat="server" Text="New Query" OnClick="NewQuery_Click" />
<asp:Button ID="btnSaveChanges" runat="server" Text="Save Changes" OnClick="SavePreferences_Click" /></td></tr>
</table>
<uc:ucDynamicQueryFeeds ID="ucFeeds" runat="server" />
</asp:Panel>
</asp:Content>
