/*
 * Declares a Web API controller with no actions, so it handles no requests of its own.
 */
using GALRANIA.Flight.EmailService.API.EmailManager;
using GALRANIA.Flight.EmailService.API.Models;
using GALRANIA.Flight.EmailService.API.ViewModel;
using System.Web.Http;
using System.Web.Mvc;
using Newtonsoft.Json;
using System.Data.Entity.Validation;
using GALRANIA.Flight.EmailService.API.Utility;

namespace GALRANIA.Flight.EmailService.API.Controllers
{
    public class EmailServiceController : ApiController
    {

    }
}
