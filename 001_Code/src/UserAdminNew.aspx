<%@ Page Language="C#" AutoEventWireup="true" Inherits="UserAdminNew" %>
<%@ Register TagPrefix="uc" TagName="ucFooter" Src="~/ucFooter.ascx" %>
<!DOCTYPE html>
<html>
<head><title>RSS Reporter - Register</title><link rel="stylesheet" type="text/css" href="Styles.css" /></head>
<body>
<form id="form1" runat="server">
<table class="box">
<tr><td colspan="2"><h1>RSS Reporter</h1>Register a new user.</td></tr>
<tr><td colspan="2"><asp:Label ID="lblError" runat="server" CssClass="error" EnableViewState="false" /></td></tr>
<tr><td>User name:</td><td><asp:TextBox ID="txtUsername" runat="server" /></td></tr>
<tr><td>Full name:</td><td><asp:TextBox ID="txtFullName" runat="server" /></td></tr>
<tr><td>Password:</td><td><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></td></tr>
<tr><td>Confirm password:</td><td><asp:TextBox ID="txtPassConfirm" runat="server" TextMode="Password" /></td></tr>
<tr><td></td><td><asp:Button ID="btnNewUser" runat="server" Text="Register" OnClick="btnNewUser_Click" /></td></tr>
<tr><td colspan="2"><a href="UserAdmin.aspx">Back to sign in</a></td></tr>
</table>
<uc:ucFooter ID="footer" runat="server" />
</form>
</body>
</html>
