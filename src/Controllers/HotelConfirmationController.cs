/*
 * Turns hotel booking details posted as JSON into PDF files with Rotativa. One action renders a
 * booking confirmation and the other a sales invoice. Both rewrite the dates and price on the
 * incoming model in place and work out a server path from a booking number. They then call the
 * file helper for that number and return a PartialViewAsPdf that saves the file at that path and
 * also returns it as the response.
 */
using GALRANIA.Flight.EmailService.API.EmailManager;
using GALRANIA.Flight.EmailService.API.Models;
using GALRANIA.Flight.EmailService.API.Utility;
using Rotativa.MVC;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Web.Http;
using System.Web.Mvc;
using RouteAttribute = System.Web.Http.RouteAttribute;

namespace GALRANIA.Flight.EmailService.API.Controllers
{
    public class HotelConfirmationController : Controller
    {
        [System.Web.Mvc.HttpPost]
        public ActionResult GenerateConfiramtaionPDF(Models.HotelConfirmationDetails confirmationDetails)
        {
            // CheckIn and CheckOut are replaced with "dd MMM yyyy" text, and Convert.ToDateTime
            // reads them back on the next lines, so the posted values must parse under the server
            // culture or the request fails.
            confirmationDetails.hotel.CheckIn = Convert.ToDateTime(confirmationDetails.hotel.CheckIn).ToString("dd MMM yyyy");
            confirmationDetails.hotel.CheckOut = Convert.ToDateTime(confirmationDetails.hotel.CheckOut).ToString("dd MMM yyyy");
            // Both dates were cut to day precision above, so TotalDays is a whole number. For
            // example, a check-out three days after check-in gives "3".
            confirmationDetails.hotel.Duration = (Convert.ToDateTime(confirmationDetails.hotel.CheckOut) - Convert.ToDateTime(confirmationDetails.hotel.CheckIn)).TotalDays.ToString();
            // Math.Round with no digit count rounds to an integer using banker's rounding, so 12.5
            // becomes 12 and 13.5 becomes 14.
            confirmationDetails.hotel.TotalSellPrice = Math.Round(confirmationDetails.hotel.TotalSellPrice);
            string pdfFilePath = HotelBookingEmailController.MapPdfPath("HotelConfirmationPDF", confirmationDetails.bookingNum);
            FileHandler.HandleExisistingFile(confirmationDetails.bookingNum, "ConfirmationPDF");
            var totalpdf = new PartialViewAsPdf("THConfirmationPDF", confirmationDetails)
            {
                FileName = pdfFilePath,
                SaveOnServerPath = pdfFilePath
            };
            return totalpdf;
        }
        [System.Web.Mvc.HttpPost]
        public ActionResult GenerateInvoicePDF(Models.HotelConfirmationDetails confirmationDetails)
        {
            var invoiceData = new SalesInvoice();
            confirmationDetails.hotel.CheckIn = Convert.ToDateTime(confirmationDetails.hotel.CheckIn).ToString("dd MMM yyyy");
            confirmationDetails.hotel.CheckOut = Convert.ToDateTime(confirmationDetails.hotel.CheckOut).ToString("dd MMM yyyy");
            confirmationDetails.hotel.Duration = (Convert.ToDateTime(confirmationDetails.hotel.CheckOut) - Convert.ToDateTime(confirmationDetails.hotel.CheckIn)).TotalDays.ToString();
            // Only KWD prices are rounded, to three decimals, so 10.12345 becomes 10.123. Other
            // currencies keep the posted value, and sellCurrency must not be null.
            confirmationDetails.hotel.TotalSellPrice = confirmationDetails.hotel.sellCurrency.ToLower() == "kwd" ? Math.Round(confirmationDetails.hotel.TotalSellPrice, 3) : confirmationDetails.hotel.TotalSellPrice;
            invoiceData.confirmationData = confirmationDetails;
            // Every "KST" in the booking number becomes "INV", so "KST123" gives "INV123", which
            // names both the invoice and its file.
            invoiceData.SalesInvoiceNo = confirmationDetails.bookingNum.Replace("KST", "INV");
            string pdfFilePath = HotelBookingEmailController.MapPdfPath("SalesInvoicePDF", invoiceData.SalesInvoiceNo);
            FileHandler.HandleExisistingFile(invoiceData.SalesInvoiceNo, "SalesInvoice");
            var totalpdf = new PartialViewAsPdf("Invoice", invoiceData)
            {
                FileName = pdfFilePath,
                SaveOnServerPath = pdfFilePath
            };
            return totalpdf;
        }
    }
}
