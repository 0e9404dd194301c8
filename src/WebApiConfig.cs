/*
 * Enables attribute routing and a conventional api/{controller}/{id} route in which id may be
 * omitted; attribute routes are mapped first, so they are tried first.
 */
using System.Web.Http;

namespace GALRANIA.Flight.EmailService.API
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API routes
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
