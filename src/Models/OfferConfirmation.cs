/*
 * Pairs a hotel confirmation with flight booking details; either reference may be null.
 */
namespace GALRANIA.Flight.EmailService.API.Models
{
    public class OfferConfirmation
    {
        public HotelConfirmationDetails hotelObj { get; set; }
        public CBDetails fligtObj { get; set; }
    }
}
