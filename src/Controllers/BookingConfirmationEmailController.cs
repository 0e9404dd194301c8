/*
 * Receives a flight booking as JSON, records it, has a PDF ticket generated, emails it to the
 * customer and reports the result. Post drives each step in order: validate, insert a tracking row
 * keyed by booking number plus a new GUID, normalize passenger types, build the view model,
 * request the PDF from the EmailBuild service, pick the template and PDF folder by ticket status,
 * send, then write the send status back to that row. The GUID handed to both database helpers is
 * what ties the insert to the later update.
 */
using GALRANIA.Flight.EmailService.API.EmailManager;
using GALRANIA.Flight.EmailService.API.Models;
using GALRANIA.Flight.EmailService.API.Utility;
using GALRANIA.Flight.EmailService.API.ViewModel;
using Newtonsoft.Json;
using Rotativa.MVC;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace GALRANIA.Flight.EmailService.API.Controllers
{
    public class BookingConfirmationEmailController : ApiController
    {
        /// <summary>
        /// To send flight confirmation mail and ticket PDF
        /// </summary>
        /// <param name="requestMessage"></param>
        /// <returns></returns>
        [System.Web.Http.Route("api/v1/FlightBookingEmail/SendBookingConfirmationEmail")]
        public async Task<IHttpActionResult> Post(HttpRequestMessage requestMessage)
        {
            CBDetails FlightData = requestMessage.Content.ReadAsAsync<CBDetails>().Result;
            #region check request body
            // Checks run in order and the first failure returns a 500 with its message; nothing
            // has been saved yet, so a rejected request leaves no row.
            if (string.IsNullOrEmpty(FlightData.HGNumber))
            {
                return InternalServerError(new Exception("No CBNumber exists in Request"));
            }
            if (string.IsNullOrEmpty(FlightData.PNRNo))
            {
                return InternalServerError(new Exception("No PNR No exists in Request"));
            }
            if (string.IsNullOrEmpty(FlightData.CustomerEmailAddress))
            {
                return InternalServerError(new Exception("No CustomerEmailAddress exists in Request"));
            }
            if (!FlightData.CustomerEmailAddress.Contains("@"))
            {
                return InternalServerError(new Exception("CustomerEmailAddress in Request doesn not contains '@' "));
            }
            #endregion
            // The GUID lets the later update find this request's row even when the same booking
            // number already has rows from earlier sends.
            string uniqueId= Guid.NewGuid().ToString();

            // The row is inserted before any PDF or mail work, so every validated request leaves a
            // row with Notes 'Starting', even if a later step throws.
            SaveBookingDataToDB(FlightData, uniqueId);
            using (CBFlightsBookingConfirmationsEntities dc = new CBFlightsBookingConfirmationsEntities())
            {
                // DateTime.MinValue and default(DateTime) are the same value, so an unset
                // BookingTime becomes the local current time and any set value is kept.
                if(FlightData.BookingTime.Equals(DateTime.MinValue))
                {
                    if (FlightData.BookingTime.Equals(default(DateTime)))
                    {
                        FlightData.BookingTime = DateTime.Now;
                    }
                }
                
            }

            // convert pax type
            foreach (var item in FlightData.Pax)
            {
                // Lowercasing makes matching case-insensitive, so 'ADT' and '0' both become
                // 'Adult'; a value that matches no case keeps its text, and PaxType must not be
                // null.
                switch (item.PaxType.ToLower())
                {
                    case "0":
                    case "adult":
                    case "adt":
                        item.PaxType = "Adult";
                        break;
                    case "1":
                    case "child":
                    case "cnn":
                    case "chd":
                        item.PaxType = "Child";
                        break;
                    case "2":
                    case "infant":
                    case "inf":
                        item.PaxType = "Infant";
                        break;
                }
            }

            CBDetailsViewModel bookingDetails = new CBDetailsViewModel()
            {
                CBFlightDetails = FlightData,
                PaymentMethod = FlightData.PaymentMethod,
                PaymentRef = FlightData.PaymentRef,
                PaymentTrackID = FlightData.PaymentTrackID,
                PaymentAmt=FlightData.TotalAmount
            };
            bookingDetails.HotelURL = GenerateHotelSearchURL(FlightData);
            #region Prepare Mail Body
            string emailStatus = "Failure";
            string notes = "";
            // This must run before the mail is built because the attachment at filePath is the PDF
            // this call produces; a failure throws out of Post and leaves the row at 'Starting'.
            PreparePDFTicket(bookingDetails);
            MailData model = new MailData();
            model.Email = FlightData.CustomerEmailAddress;
            model.HasPDF = true;
            string filePath = "";
            string pdfPath = "";
            string bodyContent = "";
            // A blank ticket number on the first passenger selects the confirmation template and
            // the ConfirmationPDF folder, and any ticket number selects the issued ones; Pax must
            // hold at least one passenger.
            if (string.IsNullOrEmpty(FlightData.Pax[0].TicketNumber))
            {
                bodyContent = RenderRazorViewToString("ConfirmationEmailController", "~/Views/ConfirmationEmail/JalrevikEmailBody.cshtml",
                                     bookingDetails);
                model.Body = bodyContent;
                model.Subject = "Booking Confirmation";
                // filePath is the local attachment and pdfPath is the public URL of the same file;
                // MapPdfPath throws ArgumentException if the number resolves outside the folder.
                filePath = MapPdfPath("ConfirmationPDF", FlightData.HGNumber);
                pdfPath = base.Request.RequestUri.Scheme + "://" + base.Request.RequestUri.Authority 
                                  + "/ConfirmationPDF/" + FlightData.HGNumber + ".pdf";
            }
            else
            {
                bodyContent = RenderRazorViewToString("ConfirmationEmailController", "~/Views/ConfirmationEmail/IssuedEmailBody.cshtml",
                                     bookingDetails);
                model.Body = bodyContent;
                model.Subject = "Your Ticket Has Been Successfully Issued";
                filePath = MapPdfPath("IssuedConfirmationPDF", FlightData.HGNumber);
                pdfPath = base.Request.RequestUri.Scheme + "://" + base.Request.RequestUri.Authority + "/IssuedConfirmationPDF/" + FlightData.HGNumber + ".pdf";
            }

            
            model.FilePath.Add(filePath);
            

            #endregion

            #region Send Mail
            MailManager mm = new MailManager();
            try
            {
                // A send failure is caught and its message becomes the row's Notes, so the caller
                // still gets a 200 whose message is Failure.
                await mm.SendMail(model);
                emailStatus = "Success";
                notes = "Success";
            }
            catch (Exception ex)
            {
                emailStatus = "Failure";
                notes = ex.Message;
            }
            #endregion

           
            //Update the database with the email status and notes
            try
            {
                // A database error here does not undo the sent mail; the response reports the
                // status together with the error text instead.
                UpdateBookingDataToDB(FlightData, uniqueId, emailStatus, pdfPath, notes);
            }
            catch (Exception ex)
            {
                return Ok(new { message = "Email Status is:" + emailStatus + ", But DB may not be updated due to " + ex.Message, pdf = pdfPath });
            }
            return Ok(new { message = emailStatus, pdf = pdfPath });
        }

        /// <summary>
        /// Renders a Razor view to a string outside the MVC pipeline. A ControllerContext is built
        /// on HttpContext.Current with route data naming controllerName, the model goes into
        /// ViewData, and the view is found as a partial so no layout is applied.
        /// </summary>
        private string RenderRazorViewToString(string controllerName, string viewName, CBDetailsViewModel model)
        {
            var routeData = new RouteData();
            routeData.Values.Add("controller", controllerName);
            var fakeControllerContext = new ControllerContext(new HttpContextWrapper(System.Web.HttpContext.Current), routeData, new ConfirmationEmailController());
            fakeControllerContext.Controller.ViewData.Model = model;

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
        /// Returns &lt;folder&gt;\&lt;number&gt;.pdf under the application root; for example,
        /// ConfirmationPDF and CB123 give ...\ConfirmationPDF\CB123.pdf. The trailing separator
        /// keeps the prefix check from accepting a sibling such as ConfirmationPDF2, and a number
        /// with '..' segments or a rooted path fails the check and throws ArgumentException.
        /// </summary>
        private static string MapPdfPath(string folder, string number)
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
        /// Finds the row SaveBookingDataToDB inserted by case-insensitive booking number and exact
        /// GUID, and stores the status, PDF URL and notes on it. If no such row exists, it inserts
        /// a fresh row with empty status and PDF path.
        /// </summary>
        private void UpdateBookingDataToDB(CBDetails flightData, string uniqueId, string emailSendingStatus, string pdfPath, string notes)
        {
            using (CBFlightsBookingConfirmationsEntities dc = new CBFlightsBookingConfirmationsEntities())
            {
                var existingEmailDetails = dc.BookingConfirmationEmails
                    .FirstOrDefault(b => b.CBNumber.ToLower() == flightData.HGNumber.ToLower() && b.UniqueID == uniqueId);

                if (existingEmailDetails != null)
                {
                    existingEmailDetails.EmailSendingStatus = emailSendingStatus;
                    existingEmailDetails.TicketPDFPath = pdfPath;
                    existingEmailDetails.Notes = notes;
                    dc.SaveChanges();

                    return;
                }
                else
                {
                    BookingConfirmationEmail emailConfirmation = new BookingConfirmationEmail()
                    {
                        CBNumber = flightData.HGNumber,
                        CustomerEmail = flightData.CustomerEmailAddress,
                        FlightDetailsJSON = JsonConvert.SerializeObject(flightData),
                        EmailSendingStatus = "",
                        TicketPDFPath = ""
                    };
                    dc.BookingConfirmationEmails.Add(emailConfirmation);
                    dc.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Posts the view model as JSON to ConfirmationEmail/FillPdfContent under the EmailBuild
        /// setting, which must exist, and blocks for up to 30 minutes; a non-success status makes
        /// EnsureSuccessStatusCode throw HttpRequestException.
        /// </summary>
        private void PreparePDFTicket(CBDetailsViewModel flightData)
        {
            var client = new HttpClient();
            // Set the base address from where your want to get or post the data.
            var EmailBuildFromConfigValue = ConfigurationManager.AppSettings["EmailBuild"].ToString();
            client.BaseAddress = new Uri(EmailBuildFromConfigValue);
            // Clear the Accept headers.
            client.DefaultRequestHeaders.Accept.Clear();

            // Add an Accept header for JSON format.
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.Timeout = TimeSpan.FromMinutes(30);
            var response = client.PostAsJsonAsync("ConfirmationEmail/FillPdfContent", flightData).Result;
            //Check if successfull  
            response.EnsureSuccessStatusCode();


        }

        /// <summary>
        /// Stores the booking as JSON as received, before passenger types are normalized, with
        /// empty status and PDF path.
        /// </summary>
        private void SaveBookingDataToDB(CBDetails flightData, string uniqueId)
        {

            using (CBFlightsBookingConfirmationsEntities dc = new CBFlightsBookingConfirmationsEntities())
            {
                BookingConfirmationEmail emailConfirmation = new BookingConfirmationEmail()
                {
                    CBNumber = flightData.HGNumber,
                    CustomerEmail = flightData.CustomerEmailAddress,
                    FlightDetailsJSON = JsonConvert.SerializeObject(flightData),
                    UniqueID = uniqueId,
                    EmailSendingStatus = "",
                    TicketPDFPath = "",
                    Notes = "Starting"
                };
                dc.BookingConfirmationEmails.Add(emailConfirmation);
                dc.SaveChanges();


            }
        }

        /// <summary>
        /// The last segment of the first flight supplies the arrival city and check-in date, and
        /// check-out is three days later; both dates use dd-MMM-yyyy in the current culture. Fixed
        /// room, locale and currency parts plus a random searchID are then appended. With no
        /// segments, the HotelSearchURL setting is returned unchanged.
        /// </summary>
        private string GenerateHotelSearchURL(CBDetails flightData)
        {
            string hotelSearchURL = ConfigurationManager.AppSettings["HotelSearchURL"];
            string cityCode = "";
            string roomDetails = "";
            var lastFlight = flightData.Flights[0].FlightSegments.LastOrDefault();
            if (lastFlight!=null)
            {
                cityCode = lastFlight.ArrivalCity;
                roomDetails = "2-0";
                var checkInDate = lastFlight.ArrivalDate.ToString("dd-MMM-yyyy");
                var checkOutDate = lastFlight.ArrivalDate.AddDays(3).ToString("dd-MMM-yyyy");
                var currency = "KWD";
                var locale = "KW";
                var searchId = RandomGenerators.GetNewCode();
                hotelSearchURL += cityCode + "/" + checkInDate + "/" + checkOutDate + "/" + locale + "/" + roomDetails + "/" + currency+"?searchID="+searchId;
            }

            return hotelSearchURL;
        }
    }
}
