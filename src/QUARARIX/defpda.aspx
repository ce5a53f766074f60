<%@ Page Language="c#" Inherits="QUARARIX.Defpda" AutoEventWireup="false" %>
