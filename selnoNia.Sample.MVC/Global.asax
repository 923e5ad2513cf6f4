<%@ Application Inherits="selnoNia.Sample.MVC.MvcApplication" Language="C#" %>
