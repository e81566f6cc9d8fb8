<%@ Application Codebehind="Global.asax.cs" Inherits="lorraTix.WebApiApplication" Language="C#" %>
