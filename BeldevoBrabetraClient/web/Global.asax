<%@ Application Language="C#" Inherits="Beldevo.Brabetra.Client.Global" %>
