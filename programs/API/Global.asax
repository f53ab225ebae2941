<%@ Application Inherits="zenririx.SPNotifications.API.WebApiApplication" Language="C#" %>
