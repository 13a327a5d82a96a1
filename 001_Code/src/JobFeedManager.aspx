<%@ Page Language="C#" MasterPageFile="~/Profile.master" AutoEventWireup="true" Inherits="JobFeedManager" Title="RSS Reporter - Job Feeds" %>
<%@ Register TagPrefix="uc" TagName="ucFeeds" Src="~/ucFeeds.ascx" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
<asp:Panel ID="panMain" runat="server">
<table>
<tr><td>Jobs that:</td><td><asp:CheckBoxList ID="lstStatusType" runat="server" RepeatDirection="Horizontal" /></td></tr>
<tr><td>Scheduled:</td><td><asp:CheckBoxList ID="lstScheduleType" runat="server" RepeatDirection="Horizontal" /></td></tr>
<tr><td>Job name:</td><td><asp:ListBox ID="lstNamingRule" runat="server" Rows="1" /> <asp:TextBox ID="txtNamingPattern" runat="server" /></td></tr>
<tr><td>History records:</td><td><asp:TextBox ID="txtMaxHistRec" runat="server" Columns="3" /></td></tr>
<tr><td></td><td><asp:CheckBox ID="chkIncludeStepCommand" runat="server" Text="Include step commands" /></td></tr>
<tr><td></td><td><asp:Button ID="btnSaveChanges" runat="server" Text="Save Changes" OnClick="SavePreferences_Click" /></td></tr>
</table>
<uc:ucFeeds ID="ucFeeds" runat="server" />
</asp:Panel>
</asp:Content>
