<%@ Page Language="C#" AutoEventWireup="true" Inherits="FeedManager" ContentType="text/xml" %>
