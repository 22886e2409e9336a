<%@ WebService Language="C#" Class="RaldaBex.Smsgate" %>
