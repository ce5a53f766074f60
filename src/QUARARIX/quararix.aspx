<%@ Page Language="c#" Inherits="QUARARIX.MainForm" AutoEventWireup="false" EnableViewState="false" EnableEventValidation="false" %>
<html>
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8">
<title>QUARARIX</title>
<meta name="viewport" content="width=device-width">
<asp:Literal id="litStyle" runat="server" />
<asp:Literal id="litJS1" runat="server" />
<asp:Literal id="litJS2" runat="server" />
</head>
<body id="Body1" runat="server">
<form id="Form1" method="post" enctype="multipart/form-data" runat="server">
<asp:Label id="InvalidPage" runat="server" Visible="false" CssClass="InvalidPage">Sidan är inte längre aktuell (bakåtknappen?). Ingen händelse skickades.</asp:Label>
<asp:PlaceHolder id="PlaceHolder1" runat="server" />
<asp:LinkButton id="StartRecord" runat="server" Visible="false">Start record</asp:LinkButton>
<asp:LinkButton id="StopRecord" runat="server" Visible="false">Stop record</asp:LinkButton>
<input type="hidden" id="Alert" runat="server" />
<input type="hidden" id="CtrlFocus" runat="server" />
<input type="hidden" id="Lostgotfocus" runat="server" />
<input type="hidden" id="Frames" runat="server" />
<input type="hidden" id="Cmd" runat="server" />
<input type="hidden" id="dlg" runat="server" />
<input type="hidden" id="CmdArgs" runat="server" />
<input type="hidden" id="Timer" runat="server" />
<input type="hidden" id="TimerElapsed" runat="server" />
<input type="hidden" id="List" runat="server" />
<input type="hidden" id="NewDialog" runat="server" />
<input type="hidden" id="PageHit" runat="server" />
<input type="hidden" id="mhp" runat="server" />
<input type="hidden" id="size" runat="server" />
<input type="hidden" id="PDAValue" runat="server" />
<input type="hidden" id="DlgId" runat="server" />
</form>
</body>
</html>
