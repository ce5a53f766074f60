<%@ Application Language="c#" Inherits="QUARARIX.Global" %>
