<%@ Page Language="C#" Inherits="Welririx.Core.UI.Web.Menu" AutoEventWireup="false" %>
<%@ Register TagPrefix="w" Namespace="Welririx.UI.Web.Controls" Assembly="NextGen" %>
<html><head runat="server"><title>Menu</title></head>
<body><% if (m_HasMenu) { %><w:Menu ID="MenuCtrl" runat="server" /><% } %></body></html>
