<%@ Page Language="C#" AutoEventWireup="true" Inherits="Privacy" %>
<!DOCTYPE html>
<html>
<head><title>RSS Reporter - Privacy</title><link rel="stylesheet" type="text/css" href="Styles.css" /></head>
<body>
<h1>Privacy</h1>
<p>RSS Reporter keeps your user name, full name, a hash of your password, the SQL Servers you add (with their logins) and your feed preferences in files on this web server. It shares them with no one; the feeds show what your SQL Servers report to anyone who has their address.</p>
<p><a href="UserAdmin.aspx">Back</a></p>
</body>
</html>
