/*
 * Drives the email endpoints end to end. Bookings builds and posts each request, and Answer
 * requires a 200 before it parses the reply. The tests then read the relay's mail folder for the
 * address to check subject, body and attachment names. Some also fetch the returned PDF URL or
 * query the email log. One test writes an airline row straight into PostgreSQL and expects the
 * confirmation view to show it.
 */
using System.Net;
using System.Text.Json.Nodes;
using Npgsql;

namespace Tests;

public class BookingEmailTests
{
    /// <summary>
    /// The status is asserted before parsing, so a failed request shows up as a wrong status code
    /// rather than as a JSON error.
    /// </summary>
    private static async Task<JsonNode> Answer(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }

    /// <summary>
    /// Returns the attachment names in sorted order, so comparisons do not depend on directory
    /// order. For example, a folder holding message.json and CB12.pdf gives ["CB12.pdf"].
    /// </summary>
    private static string[] Attachments(string mailFolder) =>
        Directory.GetFiles(mailFolder).Select(Path.GetFileName).Where(name => name != "message.json").Order().ToArray()!;

    /// <summary>
    /// Shared by both flight email tests. It expects "Success", exactly one attachment named after
    /// the booking number, and a PDF URL that serves content starting with %PDF. It then hands back
    /// the stored message and that URL.
    /// </summary>
    private static async Task<(JsonObject Mail, string PdfUrl)> SendFlightEmail(string number, string address, bool issued)
    {
        var answer = await Answer(await Bookings.Post(Bookings.FlightEmail, Bookings.Flight(number, address, issued)));
        Assert.Equal("Success", (string?)answer["message"]);
        var folder = Service.MailFolder(address);
        Assert.Equal(new[] { number + ".pdf" }, Attachments(folder));
        var pdfUrl = (string)answer["pdf"]!;
        Assert.StartsWith("%PDF", await Service.Http.GetStringAsync(pdfUrl));
        return (Service.Message(folder), pdfUrl);
    }

    [Fact]
    public async Task FlightBookingEmailCarriesTheTicketAndIsLogged()
    {
        var number = Bookings.NewNumber("CB");
        var (mail, pdfUrl) = await SendFlightEmail(number, Service.NewAddress(), issued: false);

        Assert.Equal("Booking Confirmation", (string?)mail["Subject"]);
        var body = (string)mail["Content"]!;
        // The ADT and CHD codes posted by Bookings.Flight must appear as Adult and Child next to
        // each name.
        Assert.Contains("<td>Mr John Walker</td><td>Adult</td>", body);
        Assert.Contains("<td>Miss Lina Walker</td><td>Child</td>", body);
        // Kochi and 11-Oct-2026 are the first leg's arrival city and date, and KWD is the booking
        // currency; the value after searchID= is not checked.
        Assert.Contains("/hotels/Kochi/11-Oct-2026/14-Oct-2026/KW/2-0/KWD?searchID=", body);
        Assert.EndsWith($"/ConfirmationPDF/{number}.pdf", pdfUrl);
        // NewNumber makes the number unique, so exactly one log row is expected. That row must
        // record the same status and PDF URL the caller got.
        var row = Assert.Single(await Service.EmailLog("GetEmailDetailsByCB?cb=" + number))!;
        Assert.Equal("Success", (string?)row["EmailSendingStatus"]);
        Assert.Equal(pdfUrl, (string?)row["TicketPDFPath"]);
    }

    [Fact]
    public async Task IssuedTicketEmailShowsTicketNumbers()
    {
        var number = Bookings.NewNumber("CB");
        var (mail, pdfUrl) = await SendFlightEmail(number, Service.NewAddress(), issued: true);

        // With issued set, both the subject and the PDF folder change, and the posted ticket
        // numbers appear in the body.
        Assert.Equal("Your Ticket Has Been Successfully Issued", (string?)mail["Subject"]);
        Assert.Contains("229-1111111111", (string)mail["Content"]!);
        Assert.EndsWith($"/IssuedConfirmationPDF/{number}.pdf", pdfUrl);
    }

    [Fact]
    public async Task FlightBookingEmailWithoutPnrIsRefused()
    {
        var booking = Bookings.Flight(Bookings.NewNumber("CB"), Service.NewAddress());
        // Without PNRNo, the request is expected to end in a 500 carrying this message.
        booking.Remove("PNRNo");

        var response = await Bookings.Post(Bookings.FlightEmail, booking);

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Contains("No PNR No exists in Request", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task HotelBookingEmailCarriesTheConfirmation()
    {
        var number = Bookings.NewNumber("KST");
        var address = Service.NewAddress();

        var answer = await Answer(await Bookings.Post("api/v1/HotelBookingEmail/SendBookingHotelConfirmationEmail", Bookings.Hotel(number, address)));

        Assert.Equal("Success", (string?)answer["emailStatus"]);
        Assert.EndsWith($"/HotelConfirmationPDF/{number}.pdf", (string?)answer["ConfirmationPDFURL"]);
        // This endpoint makes no sales invoice, so its URL comes back as an empty string.
        Assert.Equal("", (string?)answer["SalesInvoicePDFURL"]);
        var folder = Service.MailFolder(address);
        Assert.Equal(new[] { number + ".pdf" }, Attachments(folder));
        Assert.Contains("Deluxe Double", (string)Service.Message(folder)["Content"]!);
    }

    [Fact]
    public async Task HotelBookingEmailThatTheRelayRefusesIsReportedAsFailure()
    {
        var booking = Bookings.Hotel(Bookings.NewNumber("KST"), Service.NewAddress());
        // Without "mail", the message has no recipient and the relay answers 400. The service
        // still replies 200 but reports Failure.
        booking.Remove("mail");

        var answer = await Answer(await Bookings.Post("api/v1/HotelBookingEmail/SendBookingHotelConfirmationEmail", booking));

        Assert.Equal("Failure", (string?)answer["emailStatus"]);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    [InlineData(true, true)]
    public async Task OfferEmailAttachesThePdfOfEachPart(bool hotel, bool flight)
    {
        var address = Service.NewAddress();
        var hotelNumber = Bookings.NewNumber("KST");
        var flightNumber = Bookings.NewNumber("CB");
        // Each InlineData turns on the hotel, the flight or both; a part that is off is posted as
        // null.
        var offer = new JsonObject
        {
            ["hotelObj"] = hotel ? Bookings.Hotel(hotelNumber, address) : null,
            ["fligtObj"] = flight ? Bookings.Flight(flightNumber, address) : null
        };

        var answer = await Answer(await Bookings.Post("api/OffersBookingConfirmationEmail", offer));

        Assert.Equal("Success", (string?)answer["EmailSendingStatus"]);
        // OfType<string> drops the null of a missing part and Order matches the sorting in
        // Attachments. For example, (true, false) expects only the hotel number's PDF.
        var expected = new[] { hotel ? hotelNumber + ".pdf" : null, flight ? flightNumber + ".pdf" : null }.OfType<string>().Order();
        var folder = Service.MailFolder(address);
        Assert.Equal(expected, Attachments(folder));
        // The body must carry the hotel number whenever a hotel is present; otherwise it must
        // carry the flight number.
        Assert.Contains(hotel ? hotelNumber : flightNumber, (string)Service.Message(folder)["Content"]!);
    }

    [Fact]
    public async Task ConfirmationPageShowsTheStoredAirline()
    {
        // A fresh name each run means the assertion cannot pass on a row left by an earlier run.
        var name = "Airline " + Guid.NewGuid().ToString("N")[..8];
        await using (var connection = new NpgsqlConnection("Host=127.0.0.1;Database=cbflightsbookingconfirmations;Username=emailservice;Password=emailservice"))
        {
            await connection.OpenAsync();
            // ON CONFLICT on AirlineCode overwrites an existing KU row instead of failing, which
            // requires AirlineCode to be unique in the table.
            await using var upsert = new NpgsqlCommand(
                "INSERT INTO \"AirlineData\" (\"AirlineCode\", \"AirlineName\", \"AirlineLogoEncodedBase64\") VALUES (@code, @name, @logo) " +
                "ON CONFLICT (\"AirlineCode\") DO UPDATE SET \"AirlineName\" = EXCLUDED.\"AirlineName\", \"AirlineLogoEncodedBase64\" = EXCLUDED.\"AirlineLogoEncodedBase64\"", connection);
            upsert.Parameters.AddWithValue("code", "KU");
            upsert.Parameters.AddWithValue("name", name);
            upsert.Parameters.AddWithValue("logo", "TE9HTw==");
            await upsert.ExecuteNonQueryAsync();
        }

        // The page is fetched without any booking data and must still show the stored KU name,
        // code and logo.
        var page = await Service.Http.GetStringAsync("ConfirmationEmail/GenerateConfirmationView");

        Assert.Contains(name + " (KU)", page);
        Assert.Contains("data:image/png;base64,TE9HTw==", page);
    }
}
