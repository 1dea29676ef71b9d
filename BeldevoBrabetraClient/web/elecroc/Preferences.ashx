<%@ WebHandler Language="C#" Class="elecroc.Preferences" %>
