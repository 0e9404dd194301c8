/*
 * Builds request bodies in the shape the booking site posts and sends them as JSON through
 * Service.Http. Flight and Hotel hold the fixed names, dates, prices and PaxType codes that the
 * tests assert on. NewNumber keeps each test's booking apart from all others.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace Tests;

/// <summary>Bookings as the booking site posts them.</summary>
internal static class Bookings
{
    /// <summary>
    /// Shared by every test that sends a flight email or needs a flight log row.
    /// </summary>
    public const string FlightEmail = "api/v1/FlightBookingEmail/SendBookingConfirmationEmail";

    /// <summary>
    /// Takes the first 10 of the Guid's 32 hex digits in upper case; for example "CB" with
    /// 3f2a9c0b1d... gives "CB3F2A9C0B1D". Fresh numbers keep mail folders, PDF files and log rows
    /// from colliding.
    /// </summary>
    public static string NewNumber(string prefix) => prefix + Guid.NewGuid().ToString("N")[..10].ToUpperInvariant();

    /// <summary>A CBDetails: two passengers (with ticket numbers once issued), two flights.</summary>
    public static JsonObject Flight(string number, string email, bool issued = false, string language = "en") => new()
    {
        ["Language"] = language,
        ["BookingType"] = "2",
        ["HGNumber"] = number,
        ["PNRNo"] = "TJBBCG",
        ["CustomerEmailAddress"] = email,
        ["TotalAmount"] = 245.750,
        ["CurrencyCode"] = "KWD",
        ["PaymentMethod"] = "KNET",
        ["PaymentRef"] = "REF-7781",
        ["PaymentTrackID"] = "TRACK-5521",
        ["Flights"] = new JsonArray(
            Leg("F1", "KU", "Kuwait Airways", "KU357", "Kuwait", "Kochi", "10/10/2026 21:00:00", "11/10/2026 04:20:00", "02:15:00"),
            Leg("F2", "EK", "Emirates", "EK866", "Kochi", "Kuwait", "25/10/2026 05:25:00", "25/10/2026 08:00:00", "00:45:00")),
        ["Pax"] = new JsonArray(
            Pax("Mr", "John", "Walker", "ADT", issued ? "229-1111111111" : ""),
            Pax("Miss", "Lina", "Walker", "CHD", issued ? "229-2222222222" : ""))
    };

    /// <summary>A HotelConfirmationDetails: one room with a cancellation rule, two travellers.</summary>
    public static JsonObject Hotel(string number, string email, string currency = "KWD") => new()
    {
        ["status"] = "Confirmed",
        ["BookingTime"] = "2026-09-01T10:30:00",
        ["bookingNum"] = number,
        ["mail"] = email,
        ["ProviderConfirmation"] = "PRV-889",
        ["hotel"] = new JsonObject { ["CheckIn"] = "2026-10-11", ["CheckOut"] = "2026-10-14", ["TotalSellPrice"] = 312.4567, ["sellCurrency"] = currency },
        ["travellers"] = new JsonArray(
            new JsonObject { ["Title"] = "Mr", ["FirstName"] = "John", ["LastName"] = "Walker" },
            new JsonObject { ["Title"] = "Mrs", ["FirstName"] = "Sara", ["LastName"] = "Walker" }),
        ["rooms"] = new JsonArray(new JsonObject
        {
            ["RoomType"] = "Deluxe Double",
            ["RoomMeal"] = "Breakfast",
            ["Adult"] = 2,
            ["cancellations"] = new JsonArray(new JsonObject { ["FromDate"] = "2026-10-05", ["Price"] = 100, ["CanellationRuleText"] = "Free until 5 October" })
        })
    };

    /// <summary>
    /// The paths are relative, so they rely on the client's base address; the JsonNode is
    /// serialized as it stands.
    /// </summary>
    public static Task<HttpResponseMessage> Post(string path, JsonNode body) => Service.Http.PostAsJsonAsync(path, body);

    /// <summary>
    /// Builds one flight with a single segment whose id is id + "-1", such as "F1-1". Dates are
    /// day/month/year text. PdfTests expects a TransitTime of "02:15:00" to appear as 135 minutes.
    /// </summary>
    private static JsonObject Leg(string id, string code, string airline, string flightNumber, string from, string to, string departs, string arrives, string transit) => new()
    {
        ["FlightID"] = id,
        ["FlightSegments"] = new JsonArray(new JsonObject
        {
            ["SegmentID"] = id + "-1",
            ["AirlineCode"] = code,
            ["AirlineName"] = airline,
            ["FlightNumber"] = flightNumber,
            ["DepartureCity"] = from,
            ["DepartureAirport"] = from + " Intl",
            ["DepartureTerminal"] = "M",
            ["DepartureDate"] = departs,
            ["ArrivalCity"] = to,
            ["ArrivalAirport"] = to + " Intl",
            ["ArrivalTerminal"] = "3",
            ["ArrivalDate"] = arrives,
            ["FlightClass"] = "Y",
            ["TransitTime"] = transit
        })
    };

    /// <summary>
    /// The ticket is an empty string until issue, which is how an unissued booking is posted.
    /// </summary>
    private static JsonObject Pax(string title, string first, string last, string type, string ticket) => new()
    {
        ["Title"] = title, ["FirstName"] = first, ["LastName"] = last, ["PaxType"] = type, ["TicketNumber"] = ticket
    };
}
