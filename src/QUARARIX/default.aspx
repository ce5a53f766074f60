<%@ Page Language="c#" Inherits="QUARARIX._default" AutoEventWireup="false" %>
