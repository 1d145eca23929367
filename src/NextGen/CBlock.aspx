<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.CBlock" AutoEventWireup="false" %>
<html><head><title>CBlock</title></head>
<body>
<form id="CBlockForm" runat="server">
<asp:HiddenField ID="m_RequestData" runat="server" />
<asp:HiddenField ID="RequestCounter" runat="server" />
<asp:HiddenField ID="EbCBlockId" runat="server" />
</form>
</body></html>
