<%@ Page Language="C#" AutoEventWireup="true" Inherits="TermOfUse" %>
<!DOCTYPE html>
<html>
<head><title>RSS Reporter - Terms of Use</title><link rel="stylesheet" type="text/css" href="Styles.css" /></head>
<body>
<h1>Terms of Use</h1>
<p>RSS Reporter is provided as is, without warranty of any kind. Use it only with SQL Servers you are allowed to query; you are responsible for the logins you enter and for who can read your feeds.</p>
<p><a href="UserAdmin.aspx">Back</a></p>
</body>
</html>
