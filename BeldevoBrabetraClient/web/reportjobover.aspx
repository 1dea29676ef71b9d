<%@ Page Language="C#" AutoEventWireup="false" Inherits="Beldevo.Brabetra.Client.reportjobover" %>
