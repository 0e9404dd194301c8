/*
 * Exposes read-only queries over the booking confirmation email rows and returns them as entity
 * lists: one filters by a date range on EmailSentAt, the other by booking number. Each opens its
 * own context, materializes the query with ToList before the context is disposed, and returns an
 * empty list when nothing matches.
 */
using GALRANIA.Flight.EmailService.API.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Data.Entity;
using System.Globalization;

namespace GALRANIA.Flight.EmailService.API.Controllers
{
    public class EmailDetailsController : ApiController
    {
        /// <summary>
        /// To get all email details between a date range
        /// </summary>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <returns></returns>
        [Route("api/v1/EmailDetails/GetEmailDetails")]
        public List<BookingConfirmationEmail> Get(string dateFrom, string dateTo)
        {
            // dateFrom is required in dd/MM/yyyy form and throws FormatException otherwise, and an
            // empty dateTo means up to now. Both ends compare whole dates, so a row sent at any
            // time on the last day is included.
            DateTime StartingDate = DateTime.ParseExact(dateFrom, "dd/MM/yyyy", CultureInfo.InvariantCulture);
            DateTime EndingDate = DateTime.Now;
            if (!string.IsNullOrEmpty(dateTo))
            {
                EndingDate = DateTime.ParseExact(dateTo, "dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            List<BookingConfirmationEmail> bookingConfirmationEmails = new List<BookingConfirmationEmail>();
            using (CBFlightsBookingConfirmationsEntities dc = new CBFlightsBookingConfirmationsEntities())
            {
                var emails= dc.BookingConfirmationEmails.Where(b => DbFunctions.TruncateTime(b.EmailSentAt) >= StartingDate.Date && DbFunctions.TruncateTime(b.EmailSentAt) <= EndingDate.Date);
                if (emails != null)
                {
                    bookingConfirmationEmails = emails.ToList();
                }
            }
            return bookingConfirmationEmails;
        }

        /// <summary>
        /// To get an email details based on GALRANIA number
        /// </summary>
        /// <param name="cb"></param>
        /// <returns></returns>
        [Route("api/v1/EmailDetails/GetEmailDetailsByCB")]
        public List<BookingConfirmationEmail> Get(string cb)
        {
            List<BookingConfirmationEmail> bookingConfirmationEmails = new List<BookingConfirmationEmail>();
            using (CBFlightsBookingConfirmationsEntities dc = new CBFlightsBookingConfirmationsEntities())
            {
                // The match ignores case, and each send request inserts its own row, so one
                // booking number can return several rows.
                var emails = dc.BookingConfirmationEmails.Where(b => b.CBNumber.ToLower() == cb.ToLower());
                if (emails != null)
                {
                    bookingConfirmationEmails = emails.ToList();
                }
            }
            return bookingConfirmationEmails;
        }
    }
}
