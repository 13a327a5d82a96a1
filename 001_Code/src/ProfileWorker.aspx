<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProfileWorker" %>
