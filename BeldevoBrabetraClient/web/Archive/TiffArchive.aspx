<%@ Page Language="C#" AutoEventWireup="true" Inherits="Beldevo.Brabetra.Client.Archive.TiffArchive" %>
