<%@ Control Language="C#" AutoEventWireup="true" Inherits="ucFeeds" %>
<asp:Table ID="tblFeeds" runat="server" CssClass="feeds" />
