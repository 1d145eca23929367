<%@ Page Language="C#" Inherits="Welririx.UI.Web.ChoicePage" AutoEventWireup="false" %>
<html><head><title>Choice</title></head><body><div id="choice"></div></body></html>
