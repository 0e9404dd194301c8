/*
 * JSON-bound shape of a flight: a list of segments, each with departure and arrival details,
 * stops, baggage per passenger type, and duration figures.
 */
using System.Collections.Generic;

namespace GALRANIA.Flight.EmailService.API.Models
{
    public class FlightDetails
    {
        public string FlightID { get; set; }
        public List<FlightSegment> FlightSegments { get; set; }
        /// <summary>
        /// StopsDuration holds text, while Stop.Duration and SegmentDuration are numbers, so the
        /// same kind of value can appear in two forms.
        /// </summary>
        public List<string> StopsDuration { get; set; }
        public string TotalFlightDuration { get; set; }
    }

    public class FlightSegment
    {
        public string SegmentID { get; set; }
        public string AirlinePNR { get; set; }

        /// <summary>
        /// Departure and arrival dates must arrive as dd/MM/yyyy HH:mm:ss text and are written back
        /// in that form; any other layout fails deserialization.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(CustomDateTimeConverter))]
        public System.DateTime DepartureDate { get; set; }

        public string DepartureCity { get; set; }
        public string DepartureTerminal { get; set; }
        public string DepartureAirport { get; set; }
        public string DepartureAirportCode { get; set; }
        public string AirlineName { get; set; }
        public string AirlineCode { get; set; }
        public string AirlineLogo { get; set; }
        public string AirplaneType { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(CustomDateTimeConverter))]
        public System.DateTime ArrivalDate { get; set; }

        public string ArrivalCity { get; set; }
        public string ArrivalTerminal { get; set; }
        public string ArrivalAirport { get; set; }
        public string ArrivalAirportCode { get; set; }
        public string FlightClass { get; set; }
        public string FlightMeal { get; set; }
        public double SegmentDuration { get; set; }
        public List<Stop> FlightStops { get; set; }
        /// <summary>
        /// Nothing ties IsStop to the contents of FlightStops; both are taken as sent.
        /// </summary>
        public bool IsStop { get; set; }
        /// <summary>
        /// Typed object, so Json.NET stores whatever JSON value arrives, whether a string, a number
        /// or a JToken, without conversion.
        /// </summary>
        public object TransitTime { get; set; }
        public List<Baggage> SegmentBaggages { get; set; }
        public string FlightNumber { get; set; }
    }

    public class Baggage
    {
        public string PaxType { get; set; }
        /// <summary>
        /// Weight is text, so any unit is carried as sent.
        /// </summary>
        public string BaggageWeight { get; set; }
    }
}
