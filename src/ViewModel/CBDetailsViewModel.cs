/*
 * Carries flight booking details plus a hotel link and payment fields; the payment fields repeat
 * those on CBDetails, and nothing here keeps the two in sync.
 */
using GALRANIA.Flight.EmailService.API.Models;

namespace GALRANIA.Flight.EmailService.API.ViewModel
{
    public class CBDetailsViewModel
    {
        public CBDetails CBFlightDetails { get; set; }
        public string HotelURL { get; set; }
        public string PaymentMethod { get; set; }
        public string PaymentTrackID { get; set; }
        public string PaymentRef { get; set; }
        public decimal PaymentAmt { get; set; }
    }
}
