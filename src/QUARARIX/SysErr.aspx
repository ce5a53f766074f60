<%@ Page Language="c#" Inherits="QUARARIX.SysErr" AutoEventWireup="false" %>
<html>
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
<title>QUARARIX - fel</title>
<link href="css/menupc.css" type="text/css" rel="stylesheet">
</head>
<body>
<form id="Form1" method="post" runat="server">
<p><asp:Label id="Label2" runat="server" CssClass="SysErr" /></p>
<p><asp:HyperLink id="ReLogin1" runat="server" Target="_top">Logga in igen</asp:HyperLink></p>
</form>
</body>
</html>
