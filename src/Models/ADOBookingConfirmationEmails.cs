/*
 * Holds the same fields as BookingConfirmationEmail except UniqueID, and is not one of the DbSets
 * in CBFlightsBookingConfirmationsEntities.
 */
using System;

namespace GALRANIA.Flight.EmailService.API.Models
{
    public class ADOBookingConfirmationEmails
    {
        public int Id { get; set; }
        public string CBNumber { get; set; }
        public string CustomerEmail { get; set; }
        public DateTime EmailSentAt { get; set; }
        public string EmailSendingStatus { get; set; }
        public string TicketPDFPath { get; set; }
        public string FlightDetailsJSON { get; set; }
        public string Notes { get; set; }
    }
}
