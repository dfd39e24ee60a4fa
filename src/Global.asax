<%@ Application Inherits="evvotro.MvcApplication" Language="C#" %>
