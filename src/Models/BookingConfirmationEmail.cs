/*
 * Entity behind the BookingConfirmationEmails set. FlightDetailsJSON keeps the flight data as raw
 * JSON text, and UniqueID is the one field ADOBookingConfirmationEmails lacks.
 */
using System;

namespace GALRANIA.Flight.EmailService.API.Models
{
    public class BookingConfirmationEmail
    {
        public int Id { get; set; }
        public string CBNumber { get; set; }
        public string CustomerEmail { get; set; }
        public DateTime EmailSentAt { get; set; }
        public string EmailSendingStatus { get; set; }
        public string TicketPDFPath { get; set; }
        public string FlightDetailsJSON { get; set; }
        public string Notes { get; set; }
        public string UniqueID { get; set; }
    }
}
