<%@ Control Language="C#" AutoEventWireup="true" Inherits="ucFooter" %>
<%@ Register TagPrefix="uc" TagName="ucAssemblyVersion" Src="~/ucAssemblyVersion.ascx" %>
<div class="footer"><a href="Privacy.aspx">Privacy</a> | <a href="TermOfUse.aspx">Terms of Use</a> | <uc:ucAssemblyVersion ID="version" runat="server" /></div>
