/*
 * Sets up MVC routing: requests for .axd handlers are ignored, and other paths are read as
 * controller, action and optional id.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace GALRANIA.Flight.EmailService.API
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // This ignore rule comes first so .axd requests never reach the Default route.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // For example, ConfirmationEmail/FillPdfContent reaches the FillPdfContent action of
            // ConfirmationEmailController.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
