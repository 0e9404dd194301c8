namespace GALRANIA.Flight.EmailService.API.Models
{
    public class Passenger
    {
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Arrives as a code ("0", "ADT", "CHD", "INF", ...) and is turned into Adult, Child or
        /// Infant before the email is made.
        /// </summary>
        public string PaxType { get; set; }
        /// <summary>
        /// Empty until the ticket is issued.
        /// </summary>
        public string TicketNumber { get; set; }
    }
}
