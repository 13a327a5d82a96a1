<%@ Control Language="C#" AutoEventWireup="true" Inherits="ucAssemblyVersion" %>
<asp:Label ID="lblVersion" runat="server" />
