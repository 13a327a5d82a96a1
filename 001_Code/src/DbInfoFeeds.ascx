<%@ Control Language="C#" AutoEventWireup="true" Inherits="DbInfoFeeds" %>
<asp:Table ID="tblFeeds" runat="server" CssClass="feeds" />
