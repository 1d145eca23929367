<%@ Page Language="C#" Inherits="Welririx.Core.UI.Web.NewView" AutoEventWireup="false" %>
<html><head><title>NewView</title></head><body><form id="NewViewForm" runat="server"></form></body></html>
