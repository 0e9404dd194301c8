using System.Net;
using System.Text.Json.Nodes;

namespace Tests;

public class EmailLogTests
{
    private const string FlightEmail = "api/v1/FlightBookingEmail/SendBookingConfirmationEmail";

    /// <summary>A flight email request saves its log row before anything else.</summary>
    private static async Task<string> LoggedBooking()
    {
        var number = Bookings.NewNumber("CB");
        await Bookings.Post(FlightEmail, Bookings.Flight(number, Service.NewAddress()));
        return number;
    }

    private static async Task<JsonArray> Rows(string query) =>
        JsonNode.Parse(await Service.Http.GetStringAsync("api/v1/EmailDetails/" + query))!.AsArray();

    [Fact]
    public async Task LogByBookingNumberIgnoresLetterCase()
    {
        var number = await LoggedBooking();

        var rows = await Rows("GetEmailDetailsByCB?cb=" + number.ToLowerInvariant());

        Assert.Equal(number, (string?)Assert.Single(rows)!["CBNumber"]);
        Assert.Empty(await Rows("GetEmailDetailsByCB?cb=" + Bookings.NewNumber("CB")));
    }

    [Fact]
    public async Task LogByDateRangeHoldsTodaysRowsOnly()
    {
        var number = await LoggedBooking();
        var today = DateTime.Now.ToString("dd/MM/yyyy");
        bool Has(JsonArray rows) => rows.Any(row => (string?)row!["CBNumber"] == number);

        Assert.True(Has(await Rows($"GetEmailDetails?dateFrom={today}&dateTo={today}")));
        Assert.True(Has(await Rows($"GetEmailDetails?dateFrom={today}&dateTo=")));
        Assert.False(Has(await Rows("GetEmailDetails?dateFrom=01/01/2020&dateTo=31/12/2020")));
    }

    [Fact]
    public async Task LogByDateRangeRefusesOtherDateLayouts()
    {
        var response = await Service.Http.GetAsync("api/v1/EmailDetails/GetEmailDetails?dateFrom=2026-01-31&dateTo=");

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
    }
}
