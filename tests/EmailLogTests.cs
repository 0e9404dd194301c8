/*
 * Checks the email log lookups. First a flight email request writes a row, then that row is looked
 * up by booking number, ignoring case, and by a day/month/year date range.
 */
using System.Net;
using System.Text.Json.Nodes;

namespace Tests;

public class EmailLogTests
{
    /// <summary>A flight email request saves its log row before anything else.</summary>
    private static async Task<string> LoggedBooking()
    {
        var number = Bookings.NewNumber("CB");
        // The reply is not checked, because only the log row written for the number matters here.
        await Bookings.Post(Bookings.FlightEmail, Bookings.Flight(number, Service.NewAddress()));
        return number;
    }

    [Fact]
    public async Task LogByBookingNumberIgnoresLetterCase()
    {
        var number = await LoggedBooking();

        // The number is sent in lower case but must find the row stored in upper case.
        var rows = await Service.EmailLog("GetEmailDetailsByCB?cb=" + number.ToLowerInvariant());

        Assert.Equal(number, (string?)Assert.Single(rows)!["CBNumber"]);
        // A number that was never posted must give an empty list.
        Assert.Empty(await Service.EmailLog("GetEmailDetailsByCB?cb=" + Bookings.NewNumber("CB")));
    }

    [Fact]
    public async Task LogByDateRangeHoldsTodaysRowsOnly()
    {
        var number = await LoggedBooking();
        // The date is written in dd/MM/yyyy, the layout that the last test shows is the only one
        // accepted.
        var today = DateTime.Now.ToString("dd/MM/yyyy");
        bool Has(JsonArray rows) => rows.Any(row => (string?)row!["CBNumber"] == number);

        Assert.True(Has(await Service.EmailLog($"GetEmailDetails?dateFrom={today}&dateTo={today}")));
        // An empty dateTo must still include today's row.
        Assert.True(Has(await Service.EmailLog($"GetEmailDetails?dateFrom={today}&dateTo=")));
        Assert.False(Has(await Service.EmailLog("GetEmailDetails?dateFrom=01/01/2020&dateTo=31/12/2020")));
    }

    [Fact]
    public async Task LogByDateRangeRefusesOtherDateLayouts()
    {
        // An ISO date such as 2026-01-31 is expected to end in a 500.
        var response = await Service.Http.GetAsync("api/v1/EmailDetails/GetEmailDetails?dateFrom=2026-01-31&dateTo=");

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
    }
}
