<%@ Page Language="c#" Inherits="QUARARIX.SystemTools" AutoEventWireup="false" %>
<html>
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
<title>QUARARIX - systemverktyg</title>
<link href="css/menupc.css" type="text/css" rel="stylesheet">
</head>
<body>
<form id="Form1" method="post" runat="server">
<p><asp:LinkButton id="LinkButton1" runat="server">1127 på</asp:LinkButton></p>
<p><asp:LinkButton id="LinkButton2" runat="server">1127 av</asp:LinkButton></p>
</form>
</body>
</html>
