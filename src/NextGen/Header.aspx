<%@ Page Language="C#" Inherits="Welririx.Core.UI.Web.Header" AutoEventWireup="false" %>
<html><head><title>Header</title></head><body><div id="header">Welririx</div></body></html>
