<%@ Application Codebehind="Global.asax.cs" Inherits="GALRANIA.Flight.EmailService.API.WebApiApplication" Language="C#" %>
