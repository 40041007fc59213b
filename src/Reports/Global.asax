<%@ Application Codebehind="Global.asax.cs" Inherits="Reports.MvcApplication" Language="C#" %>
