/*
 * Newtonsoft date converter fixed to day-first dd/MM/yyyy HH:mm:ss text with 24-hour time.
 */
using Newtonsoft.Json.Converters;

namespace GALRANIA.Flight.EmailService.API.Models
{
    public class CustomDateTimeConverter : IsoDateTimeConverter
    {
        public CustomDateTimeConverter()
        {
            DateTimeFormat = "dd/MM/yyyy HH:mm:ss";
        }
    }
}
