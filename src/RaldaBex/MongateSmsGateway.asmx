<%@ WebService Language="C#" Class="RaldaBex.MongateSmsGateway" %>
