<%@ Application Inherits="Welririx.UI.Web.Global" Language="C#" %>
