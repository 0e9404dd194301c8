/*
 * Adds MVC's HandleErrorAttribute to the global filters, so it applies to every MVC controller
 * action.
 */
using System.Web;
using System.Web.Mvc;

namespace GALRANIA.Flight.EmailService.API
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
