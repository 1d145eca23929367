<%@ Page Language="C#" Inherits="Welririx.Core.UI.Web.NetworkImageRequest" %>
