/*
 * One stop on a flight segment, with airport name, airport code and a numeric duration.
 */
namespace GALRANIA.Flight.EmailService.API.Models
{
    public class Stop
    {
        public string AirportName { get; set; }
        public string AirportCode { get; set; }
        public double Duration { get; set; }
    }
}
