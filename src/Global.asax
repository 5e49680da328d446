<%@ Application Inherits="ASP.GlobalParam" Language="C#" %>
