<%@ Control Language="c#" Inherits="QUARARIX.ListControl" AutoEventWireup="false" %>
<asp:PlaceHolder id="PlaceHolder1" runat="server" />
