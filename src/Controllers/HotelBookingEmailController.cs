/*
 * Emails a hotel booking confirmation with its PDF attached. Post first asks the EmailBuild
 * service to generate the confirmation PDF, then derives the local file path and public URL from
 * the booking number. It renders the HotelEmailBody view into the mail body, sends it and returns
 * the status with the PDF URLs. Unlike the flight flow, nothing is written to the database, and
 * the helpers repeat the flight controller's rendering and path logic for
 * HotelConfirmationDetails.
 */
using GALRANIA.Flight.EmailService.API.EmailManager;
using GALRANIA.Flight.EmailService.API.Models;
using GALRANIA.Flight.EmailService.API.Utility;
using Newtonsoft.Json;
using Rotativa.MVC;
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace GALRANIA.Flight.EmailService.API.Controllers
{
    public class HotelBookingEmailController : ApiController
    {

        [System.Web.Http.Route("api/v1/HotelBookingEmail/SendBookingHotelConfirmationEmail")]
        public async Task<IHttpActionResult> Post(HttpRequestMessage requestMessage)
        {
            var confirmationDetails = requestMessage.Content.ReadAsAsync<HotelConfirmationDetails>().Result;
            var ConfirmationPDFURL = "";
            var SalesInvoicePDFURL = "";
            var confirmationFilePath = "";
            var emailStatus = "";
            //Generate Confiramtion PDF
            try
            {
                PreparePDF(confirmationDetails, "ConfirmationPDF");
                confirmationFilePath = MapPdfPath("HotelConfirmationPDF", confirmationDetails.bookingNum);
                ConfirmationPDFURL = base.Request.RequestUri.Scheme + "://" +base.Request.RequestUri.Authority+ "/HotelConfirmationPDF/" + confirmationDetails.bookingNum + ".pdf";
            }
            catch (Exception ex)
            {
                emailStatus = "failed";
                return Ok(new { emailStatus = emailStatus });
            }

            //Prepare Mail Body
            MailData model = new MailData();


            // The view is rendered as a partial, without a layout, with a
            // ConfirmationEmailController instance serving as the context's controller.
            var template = RenderRazorViewToString("HotelConfirmationController", "~/Views/HotelConfirmation/HotelEmailBody.cshtml",
                                 confirmationDetails);
            model.Body = template;
            model.Subject = "Booking Confirmation";
            model.Email = confirmationDetails.mail;
            model.HasPDF = true;
            model.FilePath.Add(confirmationFilePath);

            //Send mail
            MailManager mm = new MailManager();
            try
            {
                // A send failure shows only as emailStatus 'Failure'; the exception text is not
                // returned.
                await mm.SendMail(model);
                emailStatus = "Success";
            }
            catch (Exception ex)
            {
                emailStatus = "Failure";
            }

            // SalesInvoicePDFURL is always empty here, since Post requests only the
            // ConfirmationPDF type.
            return Ok(new { emailStatus = emailStatus, ConfirmationPDFURL = ConfirmationPDFURL, SalesInvoicePDFURL = SalesInvoicePDFURL });
        }
        private string RenderRazorViewToString(string controllerName, string viewName, HotelConfirmationDetails confirmationDetails)
        {
            var routeData = new RouteData();
            routeData.Values.Add("controller", controllerName);
            var fakeControllerContext = new ControllerContext(new HttpContextWrapper(System.Web.HttpContext.Current), routeData, new ConfirmationEmailController());
            fakeControllerContext.Controller.ViewData.Model = confirmationDetails;

            using (var sw = new StringWriter())
            {
                var viewResult = ViewEngines.Engines.FindPartialView(fakeControllerContext, viewName);
                var viewContext = new ViewContext(fakeControllerContext, viewResult.View, fakeControllerContext.Controller.ViewData, fakeControllerContext.Controller.TempData, sw);
                viewResult.View.Render(viewContext, sw);
                viewResult.ViewEngine.ReleaseView(fakeControllerContext, viewResult.View);
                return sw.GetStringBuilder().ToString();
            }
        }
        /// <summary>
        /// Applies the same confinement as the flight controllers: it returns
        /// &lt;folder&gt;\&lt;number&gt;.pdf under the application root and throws
        /// ArgumentException when the booking number resolves outside that folder. Being internal,
        /// it is visible across the assembly.
        /// </summary>
        internal static string MapPdfPath(string folder, string number)
        {
            string baseDir = Path.GetFullPath(System.Web.Hosting.HostingEnvironment.MapPath("~/" + folder));
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, number + ".pdf"));
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid booking number.");
            }
            return fullPath;
        }
        /// <summary>
        /// type picks the EmailBuild endpoint: 'ConfirmationPDF' posts to the confirmation
        /// generator, 'SalesInvoice' posts to the invoice generator, and any other value sends
        /// nothing. Each call blocks for up to 30 minutes, and a non-success status throws
        /// HttpRequestException, which Post turns into 'failed'.
        /// </summary>
        private void PreparePDF(HotelConfirmationDetails confirmationDetails, string type)
        {
            var client = new HttpClient();
            // Set the base address from where your want to get or post the data.
            var EmailBuildFromConfigValue = ConfigurationManager.AppSettings["EmailBuild"].ToString();
            client.BaseAddress = new Uri(EmailBuildFromConfigValue);
            // Clear the Accept headers.
            client.DefaultRequestHeaders.Accept.Clear();

            //Add an Accept header for JSON format.
            client.DefaultRequestHeaders.Accept.Add(new
            MediaTypeWithQualityHeaderValue("application/json"));
            client.Timeout = TimeSpan.FromMinutes(30);
            //Geting Response.
            if (type == "ConfirmationPDF")
            {
                var response = client.PostAsJsonAsync("HotelConfirmation/GenerateConfiramtaionPDF", confirmationDetails).Result;

                //Check if successfull  
                response.EnsureSuccessStatusCode();
            }
            else if (type == "SalesInvoice")
            {
                var response = client.PostAsJsonAsync("HotelConfirmation/GenerateInvoicePDF", confirmationDetails).Result;

                //Check if successfull  
                response.EnsureSuccessStatusCode();
            }

        }

    }
}
