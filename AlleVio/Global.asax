<%@ Application Codebehind="Global.asax.cs" Inherits="AlleVio.MvcApplication" Language="C#" %>
