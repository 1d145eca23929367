<%@ Page Language="C#" Inherits="Welririx.Core.UI.Web.Comments" AutoEventWireup="false" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="NextGen" %>
<html><head><title>Comments</title></head>
<body><w:NavigationBar ID="NavigationBar1" runat="server" /><w:HTMLComments ID="CommentEdit" runat="server" /><w:Button ID="button1" runat="server" Text="Save" /></body></html>
