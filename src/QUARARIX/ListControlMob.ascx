<%@ Control Language="c#" Inherits="QUARARIX.ListControlMob" AutoEventWireup="false" %>
<asp:PlaceHolder id="PlaceHolder1" runat="server" />
