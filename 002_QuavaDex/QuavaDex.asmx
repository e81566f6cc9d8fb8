<%@ WebService Language="C#" Class="QuavaDex.QuavaDex" %>
