<%@ Page Language="C#" MasterPageFile="~/Profile.master" AutoEventWireup="true" Inherits="DatabaseInfoFeedManager" Title="RSS Reporter - Database Info Feeds" %>
<%@ Register TagPrefix="uc" TagName="DbInfoFeeds" Src="~/DbInfoFeeds.ascx" %>
<asp:Content ContentPlaceHolderID="cphMain" runat="server">
<asp:Panel ID="panMain" runat="server">
<p>Database: <asp:DropDownList ID="lstDatabases" runat="server" />
<asp:Button ID="btnSaveChanges" runat="server" Text="Add Feed" OnClick="SavePreferences_Click" /></p>
<uc:DbInfoFeeds ID="ucFeeds" runat="server" />
</asp:Panel>
</asp:Content>
