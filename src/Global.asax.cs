/*
 * Wires up the application at startup: Web API routes, MVC areas, routes, filters and bundles. It
 * switches the Web API XML formatter to XmlSerializer and restricts outgoing connections to TLS
 * 1.2. Unhandled errors are appended to App_Data/ErrorLog.txt.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;
using System.Web.Http;
using System.Net;

namespace GALRANIA.Flight.EmailService.API
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            AreaRegistration.RegisterAllAreas();
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            BundleConfig.RegisterBundles(BundleTable.Bundles);

            var Xml = GlobalConfiguration.Configuration.Formatters.XmlFormatter;
            Xml.UseXmlSerializer = true;
            // Assignment replaces the protocol set rather than adding to it, so
            // ServicePointManager-based calls, such as MailManager's HttpClient, negotiate only
            // TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }
        protected void Application_Error()
        {
            Exception exc = Server.GetLastError();
            string logFilePath = Server.MapPath("~/App_Data/ErrorLog.txt");

            try
            {
                // If GetLastError returns null, reading exc.Message throws inside the try, the
                // empty catch drops it, and nothing is written.
                string logMessage = string.Format("\r\n[{0}]\r\nMessage: {1}\r\nSource: {2}\r\nStackTrace: {3}\r\n--------------------------------------------------",
                    DateTime.Now, exc.Message, exc.Source, exc.StackTrace);

                System.IO.File.AppendAllText(logFilePath, logMessage);
            }
            catch
            {
            }
        }
    }
}
