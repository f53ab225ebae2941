<%@ Page Language="C#" Inherits="System.Web.Mvc.ViewPage" %>
<!DOCTYPE html>
<html>
<head><title>zenririx Background Automation Service</title></head>
<body><h1>zenririx Background Automation Service</h1></body>
</html>
