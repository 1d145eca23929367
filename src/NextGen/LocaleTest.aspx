<%@ Page Language="C#" Inherits="NextGen.LocaleTest" %>
<html><body><asp:Literal id="literal" runat="server" /></body></html>
