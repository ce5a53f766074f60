<%@ Page Language="c#" Inherits="QUARARIX.Defphone" AutoEventWireup="false" %>
