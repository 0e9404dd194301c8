/*
 * Posts bookings to the PDF actions and reads the text of the PDF saved under the site. It checks
 * that ticket, invoice and hotel PDFs land in their folders and show the posted data, and that a
 * booking number with a path is refused.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Tests;

public class PdfTests
{
    /// <summary>
    /// Wraps the booking as CBFlightDetails and expects a PDF in the reply. It then reads the copy
    /// saved in the folder under the booking number.
    /// </summary>
    private static async Task<string> FlightPdf(JsonObject booking, string folder)
    {
        var response = await Bookings.Post("ConfirmationEmail/FillPdfContent", new JsonObject { ["CBFlightDetails"] = booking, ["PaymentMethod"] = "KNET" });

        Assert.Equal("application/pdf", response.Content.Headers.ContentType?.MediaType);
        Assert.StartsWith("%PDF", await response.Content.ReadAsStringAsync());
        return Service.PdfText(Service.Site($"{folder}/{booking["HGNumber"]}.pdf"));
    }

    [Fact]
    public async Task FlightTicketBeforeIssueListsPassengersAndTransitMinutes()
    {
        var text = await FlightPdf(Bookings.Flight(Bookings.NewNumber("CB"), Service.NewAddress()), "ConfirmationPDF");

        Assert.Contains("Mr John Walker", text);
        Assert.Contains("Miss Lina Walker", text);
        Assert.Contains("KU357", text);
        // TransitTime "02:15:00" must be shown as 2 × 60 + 15 = 135 minutes, not as the raw time.
        Assert.Contains("135", text);
        Assert.DoesNotContain("02:15", text);
    }

    [Fact]
    public async Task IssuedFlightTicketGoesToItsOwnFolderWithTicketNumbers()
    {
        var text = await FlightPdf(Bookings.Flight(Bookings.NewNumber("CB"), Service.NewAddress(), issued: true), "IssuedConfirmationPDF");

        Assert.Contains("229-2222222222", text);
    }

    [Fact]
    public async Task ArabicFlightTicketHasArabicLabels()
    {
        var text = await FlightPdf(Bookings.Flight(Bookings.NewNumber("CB"), Service.NewAddress(), language: "AR"), "ConfirmationPDF");

        // FormKC folds Arabic presentation forms, which PDF text extraction can return, into plain
        // letters before comparing.
        Assert.Contains("رقم التذكرة", text.Normalize(NormalizationForm.FormKC));
        Assert.Contains("Lina Walker", text);
    }

    [Fact]
    public async Task BookingNumberLeavingItsFolderIsRefused()
    {
        // "../escaped" would place ConfirmationPDF/../escaped.pdf at the site root, so the test
        // expects a 500 and no such file.
        var response = await Bookings.Post("ConfirmationEmail/FillPdfContent", new JsonObject { ["CBFlightDetails"] = Bookings.Flight("../escaped", Service.NewAddress()) });

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.False(File.Exists(Service.Site("escaped.pdf")));
    }

    [Fact]
    public async Task HotelConfirmationShowsStayDatesAndNights()
    {
        var number = Bookings.NewNumber("KST");
        var response = await Bookings.Post("HotelConfirmation/GenerateConfiramtaionPDF", Bookings.Hotel(number, Service.NewAddress()));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var text = Service.PdfText(Service.Site($"HotelConfirmationPDF/{number}.pdf"));
        Assert.Contains("11 Oct 2026", text);
        Assert.Contains("14 Oct 2026", text);
        // 11 to 14 October gives 3 nights, and the price of 312.4567 is expected as "312 KWD".
        Assert.Matches(@"Nights\s+3\b", text);
        Assert.Matches(@"Price\s+312 KWD", text);
        Assert.Contains("Free until 5 October", text);
    }

    [Fact]
    public async Task SalesInvoiceIsNumberedInvAndKeepsThreeKwdDecimals()
    {
        var number = Bookings.NewNumber("KST");
        var response = await Bookings.Post("HotelConfirmation/GenerateInvoicePDF", Bookings.Hotel(number, Service.NewAddress()));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The invoice number swaps KST for INV, so KST1A2B becomes INV1A2B.
        var invoice = number.Replace("KST", "INV");
        var text = Service.PdfText(Service.Site($"SalesInvoicePDF/{invoice}.pdf"));
        Assert.Contains("Sales invoice " + invoice, text);
        // 312.4567 rounded to three KWD decimals gives 312.457.
        Assert.Contains("312.457 KWD", text);
    }
}
