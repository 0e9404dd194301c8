/*
 * Sends one offer confirmation email that can cover a hotel booking, a flight booking or both.
 * Post first asks the service at the EmailBuild address to render each PDF. It records the flight
 * booking in the database before sending and updates that record afterwards, matched through a
 * fresh GUID. The email body comes from a Razor view rendered to a string, and the local PDF paths
 * are attached. Callers get a 200 response with the send status and public PDF URLs, except when
 * flight validation fails, which returns 500.
 */
using GALRANIA.Flight.EmailService.API.EmailManager;
using GALRANIA.Flight.EmailService.API.Models;
using GALRANIA.Flight.EmailService.API.Utility;
using GALRANIA.Flight.EmailService.API.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace GALRANIA.Flight.EmailService.API.Controllers
{
    public class OffersBookingConfirmationEmailController : ApiController
    {
        [System.Web.Http.HttpPost]
        public async Task<IHttpActionResult> Post([FromBody] OfferConfirmation offerConfirmation)
        {
            var hotelPdfPath = string.Empty;
            var flightPdfPath = string.Empty;
            var hPdfUri = "";
            var fPdfUri = "";
            var emailSendingStatus = "";
            // If the hotel PDF fails, the request ends at once with a 200 response whose status is
            // "failed". No email is sent and no flight row is written.
            if (offerConfirmation.hotelObj != null)
            {
                try
                {
                    PreparePDFHotels(offerConfirmation.hotelObj, "ConfirmationPDF");
                    // The local path is attached to the email, while the URI built from the
                    // current request's scheme and host is returned to the caller. Both expect the
                    // PDF service to have saved the file under HotelConfirmationPDF, named by
                    // bookingNum.
                    hotelPdfPath = System.Web.Hosting.HostingEnvironment.MapPath("~/HotelConfirmationPDF/" + offerConfirmation.hotelObj.bookingNum + ".pdf");
                    hPdfUri = Request.RequestUri.Scheme + "://" + Request.RequestUri.Authority + "/HotelConfirmationPDF/" + offerConfirmation.hotelObj.bookingNum + ".pdf";
                }
                catch (Exception ex)
                {
                    emailSendingStatus = "failed";
                    return Ok(new { EmailSendingStatus = emailSendingStatus });
                }
            }
            var flightsUniqueID = "";
            if (offerConfirmation.fligtObj != null)
            {
                // Each missing or malformed flight field stops the request with a 500 before
                // anything is stored. The address check only looks for an "@".
                if (string.IsNullOrEmpty(offerConfirmation.fligtObj.HGNumber))
                {
                    return InternalServerError(new Exception("No CBNumber exists in Request"));
                }
                if (string.IsNullOrEmpty(offerConfirmation.fligtObj.PNRNo))
                {
                    return InternalServerError(new Exception("No PNR No exists in Request"));
                }
                if (string.IsNullOrEmpty(offerConfirmation.fligtObj.CustomerEmailAddress))
                {
                    return InternalServerError(new Exception("No CustomerEmailAddress exists in Request"));
                }
                if (!offerConfirmation.fligtObj.CustomerEmailAddress.Contains("@"))
                {
                    return InternalServerError(new Exception("CustomerEmailAddress in Request doesn not contains '@' "));
                }
                // The GUID ties the row inserted now to the update after sending, so a repeat
                // request with the same HGNumber gets a row of its own.
                flightsUniqueID = Guid.NewGuid().ToString();
                SaveBookingDataToDBFlights(offerConfirmation.fligtObj, flightsUniqueID);
                using (CBFlightsBookingConfirmationsEntities dbEntity = new CBFlightsBookingConfirmationsEntities())
                {
                    // An unset BookingTime is replaced with the local current time before the PDF
                    // and email are built. An unset time reads as DateTime.MinValue, the default
                    // for DateTime.
                    if (offerConfirmation.fligtObj.BookingTime.Equals(DateTime.MinValue))
                    {
                        offerConfirmation.fligtObj.BookingTime = DateTime.Now;
                    }
                }
                // Passenger type codes are mapped case-insensitively. "0", "adult" and "adt"
                // become Adult; "1", "child", "cnn" and "chd" become Child; "2", "infant" and
                // "inf" become Infant. Any other value is left as posted, and PaxType must not be
                // null.
                foreach (var paxobj in offerConfirmation.fligtObj.Pax)
                {
                    if (paxobj.PaxType.ToLower() == "0" || paxobj.PaxType.ToLower() == "adult" || paxobj.PaxType.ToLower() == "adt")
                    {
                        paxobj.PaxType = "Adult";
                    }
                    else if (paxobj.PaxType.ToLower() == "1" || paxobj.PaxType.ToLower() == "child" || paxobj.PaxType.ToLower() == "cnn" || paxobj.PaxType.ToLower() == "chd")
                    {
                        paxobj.PaxType = "Child";
                    }
                    else if (paxobj.PaxType.ToLower() == "2" || paxobj.PaxType.ToLower() == "infant" || paxobj.PaxType.ToLower() == "inf")
                    {
                        paxobj.PaxType = "Infant";
                    }
                }

                var viewModel = new CBDetailsViewModel()
                {
                    CBFlightDetails = offerConfirmation.fligtObj,
                    PaymentMethod = offerConfirmation.fligtObj.PaymentMethod,
                    PaymentRef = offerConfirmation.fligtObj.PaymentRef,
                    PaymentTrackID = offerConfirmation.fligtObj.PaymentTrackID,
                    PaymentAmt = offerConfirmation.fligtObj.TotalAmount
                };
                viewModel.HotelURL = GenerateHotelSearchURLFlights(offerConfirmation.fligtObj);
                // This call is not wrapped in a try, unlike the hotel PDF, so a failed render
                // throws out of Post after the flight row has already been saved.
                PreparePDFTicketFlights(viewModel);

                // The folder depends on the first passenger's ticket number: none gives
                // ConfirmationPDF, one gives IssuedConfirmationPDF, and both are named by
                // HGNumber. Pax must hold at least one passenger.
                if (string.IsNullOrEmpty(offerConfirmation.fligtObj.Pax[0].TicketNumber))
                {
                    flightPdfPath = System.Web.Hosting.HostingEnvironment.MapPath("~/ConfirmationPDF/" + offerConfirmation.fligtObj.HGNumber + ".pdf");
                    fPdfUri = Request.RequestUri.Scheme + "://" + Request.RequestUri.Authority + "/ConfirmationPDF/" + offerConfirmation.fligtObj.HGNumber + ".pdf";
                }
                else
                {
                    flightPdfPath = System.Web.Hosting.HostingEnvironment.MapPath("~/IssuedConfirmationPDF/" + offerConfirmation.fligtObj.HGNumber + ".pdf");
                    fPdfUri = Request.RequestUri.Scheme + "://" + Request.RequestUri.Authority + "/IssuedConfirmationPDF/" + offerConfirmation.fligtObj.HGNumber + ".pdf";
                }
            }
            var mailobj = new MailData();
            var confirmationDetails = new HotelConfirmationDetails();
            // The email view always receives a HotelConfirmationDetails. For a flight-only offer
            // one is built with HGNumber as the booking number and the first passenger's name and
            // title as the only traveller. With neither part present, those fields are null and
            // BookingTime is now.
            if (offerConfirmation.hotelObj != null)
            {
                confirmationDetails = offerConfirmation.hotelObj;
            }
            else
            {
                confirmationDetails = new HotelConfirmationDetails()
                {
                    bookingNum = offerConfirmation.fligtObj?.HGNumber,
                    BookingTime = offerConfirmation.fligtObj == null ? DateTime.Now : offerConfirmation.fligtObj.BookingTime,
                    travellers = new List<Traveller>()
                   {
                        new Traveller()
                        {
                            FirstName = offerConfirmation.fligtObj?.Pax?.FirstOrDefault()?.FirstName,
                            LastName = offerConfirmation.fligtObj?.Pax?.FirstOrDefault()?.LastName,
                            Title = offerConfirmation.fligtObj?.Pax?.FirstOrDefault()?.Title
                        }
                   }
                };
            }
            var controllerName = "ConfirmationEmailController";
            var razorViewPath = "~/Views/ConfirmationEmail/OfferEmailBody.cshtml";
            var emailBody = RenderRazorViewToString(controllerName, razorViewPath, confirmationDetails);
            mailobj.Body = emailBody;

            mailobj.Subject = "Offer Confirmation";
            // The hotel's mail address is used when it is non-empty; otherwise the flight
            // customer's address is used.
            mailobj.Email = string.IsNullOrEmpty(offerConfirmation.hotelObj?.mail) ? offerConfirmation.fligtObj?.CustomerEmailAddress : offerConfirmation.hotelObj.mail;
            mailobj.HasPDF = true;
            // Both paths are added even when a part was absent, in which case that entry is the
            // empty string.
            mailobj.FilePath.Add(hotelPdfPath);
            mailobj.FilePath.Add(flightPdfPath);
            MailManager manager = new MailManager();
            // A send failure is recorded as "Failure" instead of being thrown, so the database
            // update below still runs.
            try
            {
                await manager.SendMail(mailobj);
                emailSendingStatus = "Success";
            }
            catch (Exception ex)
            {
                emailSendingStatus = "Failure";
            }
            // Only flight bookings are written back. TicketPDFPath receives the public URI, not
            // the local file path.
            try
            {
                if (offerConfirmation.fligtObj != null)
                {
                    UpdateBookingDataToDBFlights(offerConfirmation.fligtObj, flightsUniqueID, emailSendingStatus, fPdfUri, "");
                }
            }
            catch (Exception ex)
            {
                // A database failure still returns 200, with the send status and the exception
                // message folded into EmailSendingStatus.
                return Ok(new { EmailSendingStatus = "Email Status is:" + emailSendingStatus + ", But DB may not be updated due to " + ex.Message, FligtPdfPath = fPdfUri });
            }
            // FlightPdfPath is always empty here; the flight URI is carried in FligtPdfPath.
            return Ok(new { EmailSendingStatus = emailSendingStatus, HotelPdfPath = hPdfUri, FlightPdfPath = "", FligtPdfPath = fPdfUri });
        }

        /// <summary>
        /// Renders a Razor partial view to a string outside an MVC action. It builds a
        /// ControllerContext from the current HttpContext, a route naming the controller and a new
        /// ConfirmationEmailController that holds the model in ViewData. HttpContext.Current must
        /// be set, so it works only on a request thread, and the view engine must find viewName,
        /// otherwise viewResult.View is null.
        /// </summary>
        private string RenderRazorViewToString(string controllerName, string viewName, HotelConfirmationDetails confirmationDetails)
        {
            RouteData routeData = new RouteData();
            routeData.Values.Add("controller", controllerName);
            ControllerContext controllerContext = new ControllerContext(
                new RequestContext(
                    new HttpContextWrapper(HttpContext.Current),
                    routeData),
                new ConfirmationEmailController());
            controllerContext.Controller.ViewData.Model = confirmationDetails;
            using (var sw = new StringWriter())
            {
                ViewEngineResult viewResult = ViewEngines.Engines.FindPartialView(
                    controllerContext, viewName);
                var viewContext = new ViewContext(
                    controllerContext, viewResult.View, controllerContext.Controller.ViewData, controllerContext.Controller.TempData, sw);
                viewResult.View.Render(viewContext, sw);
                viewResult.ViewEngine.ReleaseView(controllerContext, viewResult.View);
                return sw.GetStringBuilder().ToString();
            }
        }

        /// <summary>
        /// Uses the same rendering steps and the same HotelConfirmationDetails model type as
        /// RenderRazorViewToString.
        /// </summary>
        private string RenderRazorViewToStringHotels(string controllerName, string viewName, HotelConfirmationDetails confirmationDetails)
        {
            RouteData routeData = new RouteData();
            routeData.Values.Add("controller", controllerName);
            ControllerContext controllerContext = new ControllerContext(
                new RequestContext(
                    new HttpContextWrapper(HttpContext.Current),
                    routeData),
                new ConfirmationEmailController());
            controllerContext.Controller.ViewData.Model = confirmationDetails;
            using (var sw = new StringWriter())
            {
                ViewEngineResult viewResult = ViewEngines.Engines.FindPartialView(
                    controllerContext, viewName);
                var viewContext = new ViewContext(
                    controllerContext, viewResult.View, controllerContext.Controller.ViewData, controllerContext.Controller.TempData, sw);
                viewResult.View.Render(viewContext, sw);
                viewResult.ViewEngine.ReleaseView(controllerContext, viewResult.View);
                return sw.GetStringBuilder().ToString();
            }
        }
        /// <summary>
        /// Asks the PDF service at the EmailBuild setting to render a hotel PDF. Type
        /// "ConfirmationPDF" posts to GenerateConfiramtaionPDF, "SalesInvoice" posts to
        /// GenerateInvoicePDF, and any other type sends nothing. .Result blocks for up to the
        /// 30-minute timeout, and EnsureSuccessStatusCode throws on a non-2xx status, which Post
        /// catches.
        /// </summary>
        private void PreparePDFHotels(HotelConfirmationDetails confirmationDetails, string type)
        {
            HttpClient client = new HttpClient();
            // A missing EmailBuild setting throws here. The relative paths below replace the base
            // address's last segment unless that address ends with "/".
            var emailBuild = System.Configuration.ConfigurationManager.AppSettings["EmailBuild"].ToString();
            client.BaseAddress = new Uri(emailBuild);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.Timeout = TimeSpan.FromMinutes(30);
            if (type == "ConfirmationPDF")
            {
                HttpResponseMessage response = client.PostAsJsonAsync("HotelConfirmation/GenerateConfiramtaionPDF", confirmationDetails).Result;
                response.EnsureSuccessStatusCode();
            }
            else if (type == "SalesInvoice")
            {
                HttpResponseMessage response = client.PostAsJsonAsync("HotelConfirmation/GenerateInvoicePDF", confirmationDetails).Result;
                response.EnsureSuccessStatusCode();
            }
        }
        /// <summary>
        /// Uses the same rendering steps as RenderRazorViewToString, but the model is a
        /// CBDetailsViewModel.
        /// </summary>
        private string RenderRazorViewToStringFlights(string controllerName, string viewName, CBDetailsViewModel model)
        {
            RouteData routeData = new RouteData();
            routeData.Values.Add("controller", controllerName);
            ControllerContext controllerContext = new ControllerContext(
                new RequestContext(
                    new HttpContextWrapper(HttpContext.Current),
                    routeData),
                new ConfirmationEmailController());
            controllerContext.Controller.ViewData.Model = model;
            using (var sw = new StringWriter())
            {
                ViewEngineResult viewResult = ViewEngines.Engines.FindPartialView(
                    controllerContext, viewName);
                var viewContext = new ViewContext(
                    controllerContext, viewResult.View, controllerContext.Controller.ViewData, controllerContext.Controller.TempData, sw);
                viewResult.View.Render(viewContext, sw);
                viewResult.ViewEngine.ReleaseView(controllerContext, viewResult.View);
                return sw.GetStringBuilder().ToString();
            }
        }
        /// <summary>
        /// Completes the row inserted by SaveBookingDataToDBFlights. The row is found by
        /// case-insensitive CBNumber and exact UniqueID, then gets the send status, PDF URI and
        /// notes. If no row matches, a new one is inserted with only the number, email and
        /// serialized flight data, and the status, path and notes passed in are not stored.
        /// </summary>
        private void UpdateBookingDataToDBFlights(CBDetails flightData, string uniqueId, string emailSendingStatus, string pdfPath, string notes)
        {
            using (CBFlightsBookingConfirmationsEntities dbEntity = new CBFlightsBookingConfirmationsEntities())
            {
                var result = dbEntity.BookingConfirmationEmails.FirstOrDefault(b => b.CBNumber.ToLower() == flightData.HGNumber.ToLower() && b.UniqueID == uniqueId);
                if (result != null)
                {
                    result.EmailSendingStatus = emailSendingStatus;
                    result.TicketPDFPath = pdfPath;
                    result.Notes = notes;
                    dbEntity.SaveChanges();
                }
                else
                {
                    var jsonFlightData = JsonConvert.SerializeObject(flightData);
                    BookingConfirmationEmail book = new BookingConfirmationEmail()
                    {
                        CBNumber = flightData.HGNumber,
                        CustomerEmail = flightData.CustomerEmailAddress,
                        FlightDetailsJSON = jsonFlightData,
                        EmailSendingStatus = "",
                        TicketPDFPath = ""
                    };
                    dbEntity.BookingConfirmationEmails.Add(book);
                    dbEntity.SaveChanges();
                }

            }

        }
        /// <summary>
        /// Posts the flight view model to ConfirmationEmail/FillPdfContent on the EmailBuild
        /// service. It uses the same blocking call, 30-minute timeout and throw on a non-2xx status
        /// as PreparePDFHotels.
        /// </summary>
        private void PreparePDFTicketFlights(CBDetailsViewModel flightData)
        {
            HttpClient client = new HttpClient();
            var emailBuild = System.Configuration.ConfigurationManager.AppSettings["EmailBuild"].ToString();
            client.BaseAddress = new Uri(emailBuild);
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.Timeout = TimeSpan.FromMinutes(30);

            HttpResponseMessage response = client.PostAsJsonAsync("ConfirmationEmail/FillPdfContent", flightData).Result;
            response.EnsureSuccessStatusCode();
        }
        /// <summary>
        /// Inserts the starting row for a flight email before anything is sent. The whole CBDetails
        /// is stored as JSON, status and PDF path are empty, and Notes is "Starting". The GUID lets
        /// UpdateBookingDataToDBFlights find this row later.
        /// </summary>
        private void SaveBookingDataToDBFlights(CBDetails flightData, string uniqueId)
        {
            using (CBFlightsBookingConfirmationsEntities dbEntity = new CBFlightsBookingConfirmationsEntities())
            {
                var jsonFlightData = JsonConvert.SerializeObject(flightData);
                BookingConfirmationEmail book = new BookingConfirmationEmail()
                {
                    CBNumber = flightData.HGNumber,
                    CustomerEmail = flightData.CustomerEmailAddress,
                    FlightDetailsJSON = jsonFlightData,
                    UniqueID = uniqueId,
                    EmailSendingStatus = "",
                    TicketPDFPath = "",
                    Notes = "Starting"
                };
                dbEntity.BookingConfirmationEmails.Add(book);
                dbEntity.SaveChanges();
            }
        }
        /// <summary>
        /// Builds a hotel search link from the last segment of the first flight, using its arrival
        /// city and arrival date for check-in. Check-out is three days later, with room string
        /// "2-0", locale KW and currency KWD. For city "XYZ" the appended part reads
        /// "XYZ/&lt;in&gt;/&lt;out&gt;/KW/2-0/KWD?searchID=&lt;code&gt;". With no segments the base
        /// URL is returned unchanged, and Flights must have at least one entry.
        /// </summary>
        private string GenerateHotelSearchURLFlights(CBDetails flightData)
        {
            var hotelSearchURL = System.Configuration.ConfigurationManager.AppSettings["HotelSearchURL"];
            string cityCode = "";
            string roomDetails = "";
            var lastFlight = flightData.Flights[0].FlightSegments.LastOrDefault();
            if (lastFlight != null)
            {
                cityCode = lastFlight.ArrivalCity;
                roomDetails = "2-0";
                string checkInDate = lastFlight.ArrivalDate.ToString("dd-MMM-yyyy");
                string checkOutDate = lastFlight.ArrivalDate.AddDays(3).ToString("dd-MMM-yyyy");
                string currency = "KWD";
                string locale = "KW";
                string searchId = RandomGenerators.GetNewCode();
                hotelSearchURL += cityCode + "/" + checkInDate + "/" + checkOutDate + "/" + locale + "/" + roomDetails + "/" + currency + "?searchID=" + searchId;
            }
            return hotelSearchURL;
        }
    }
}
