<%@ WebService Language="C#" Class="RaldaBex.admin" %>
