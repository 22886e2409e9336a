<%@ Application Inherits="RaldaBex.Global" Language="C#" %>
