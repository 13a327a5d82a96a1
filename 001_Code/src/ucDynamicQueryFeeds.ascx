<%@ Control Language="C#" AutoEventWireup="true" Inherits="ucDynamicQueryFeeds" %>
<asp:Table ID="tblFeeds" runat="server" CssClass="feeds" />
