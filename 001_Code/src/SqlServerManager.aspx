<%@ Page Language="C#" MasterPageFile="~/Profile.master" AutoEventWireup="true" Inherits="SqlServerManager" Title="RSS Reporter - Add SQL Server" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
<table>
<tr><td colspan="2" class="title">Add a SQL Server</td></tr>
<tr><td>Instance:</td><td><asp:TextBox ID="txtServer" runat="server" /></td></tr>
<tr><td>Friendly name:</td><td><asp:TextBox ID="txtServerFriendlyName" runat="server" /></td></tr>
<tr><td>Authentication:</td><td><select name="cmbAuthType"><option value="sqlAuth">SQL Server login</option><option value="winAuth">Windows authentication</option></select></td></tr>
<tr><td>Login:</td><td><input type="text" name="txtLogin" /></td></tr>
<tr><td>Password:</td><td><input type="password" name="txtPassword" /></td></tr>
<tr><td></td><td><asp:Button ID="btnNewServer" runat="server" Text="Add Server" OnClick="btnAddServer_Click" /></td></tr>
</table>
</asp:Content>
