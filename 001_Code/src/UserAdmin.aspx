<%@ Page Language="C#" AutoEventWireup="true" Inherits="UserAdmin" %>
<%@ Register TagPrefix="uc" TagName="ucFooter" Src="~/ucFooter.ascx" %>
<!DOCTYPE html>
<html>
<head><title>RSS Reporter - Sign in</title><link rel="stylesheet" type="text/css" href="Styles.css" /></head>
<body>
<form id="form1" runat="server">
<table class="box">
<tr><td colspan="2"><h1>RSS Reporter</h1>Sign in to manage your feeds.</td></tr>
<tr><td colspan="2"><asp:Label ID="lblError" runat="server" CssClass="error" EnableViewState="false" /></td></tr>
<tr><td>User name:</td><td><asp:TextBox ID="txtUsername" runat="server" />
<asp:RequiredFieldValidator ID="valUserName" runat="server" ControlToValidate="txtUsername" ErrorMessage="Required" CssClass="error" /></td></tr>
<tr><td>Password:</td><td><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
<asp:RequiredFieldValidator ID="valPassword" runat="server" ControlToValidate="txtPassword" ErrorMessage="Required" CssClass="error" /></td></tr>
<tr><td colspan="2">To change your password, enter the new one twice:</td></tr>
<tr><td>New password:</td><td><asp:TextBox ID="txtNewPassword" runat="server" TextMode="Password" /></td></tr>
<tr><td>Confirm new password:</td><td><asp:TextBox ID="txtConfNewPassword" runat="server" TextMode="Password" /></td></tr>
<tr><td></td><td><asp:Button ID="btnExisting" runat="server" Text="Sign in" OnClick="btnContinue_Click" /></td></tr>
<tr><td colspan="2">No account yet? <a href="UserAdminNew.aspx">Register</a></td></tr>
</table>
<uc:ucFooter ID="footer" runat="server" />
</form>
</body>
</html>
