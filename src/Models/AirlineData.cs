/*
 * Entity behind the AirlineDatas set, holding an airline's code, name, and logo as both a path and
 * base64 text.
 */
namespace GALRANIA.Flight.EmailService.API.Models
{
    public class AirlineData
    {
        public string AirlineCode { get; set; }
        public string AirlineName { get; set; }
        public string AirlineLogoPath { get; set; }
        public string AirlineLogoEncodedBase64 { get; set; }
    }
}
