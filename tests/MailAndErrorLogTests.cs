/*
 * Checks the plain email endpoint, which takes query parameters and hands the message to the
 * relay. Also checks that a failing MVC request leaves a message and a stack trace in
 * App_Data/ErrorLog.txt.
 */
using System.Net;
using System.Text.Json.Nodes;

namespace Tests;

public class MailAndErrorLogTests
{
    [Fact]
    public async Task PlainEmailReachesTheRelayWithItsSubjectAndCopy()
    {
        var address = Service.NewAddress();
        // %20 decodes to spaces, so the relay must store "Your code is 42" as the content.
        var answer = await Service.Http.GetStringAsync($"api/SendEmailBody?EmailBody=Your%20code%20is%2042&EmailAddress={address}&CC=office@mail.example&Subject=Verify");

        Assert.Equal("Success", (string?)JsonNode.Parse(answer)!["EmailSendingStatus"]);
        var message = Service.Message(Service.MailFolder(address));
        Assert.Equal("Verify", (string?)message["Subject"]);
        Assert.Equal("Your code is 42", (string?)message["Content"]);
        Assert.Equal("office@mail.example", (string?)message["Cc"]![0]);
    }

    [Fact]
    public async Task PlainEmailWithoutAddressMatchesNoAction()
    {
        // Without EmailAddress, the request matches no action and gets a 404 rather than an error.
        var response = await Service.Http.GetAsync("api/SendEmailBody?EmailBody=Hello");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }

    [Fact]
    public async Task FailingMvcRequestIsAppendedToTheErrorLog()
    {
        var log = Service.Site("App_Data/ErrorLog.txt");
        // The log's current length is kept so that only text appended by this request is read.
        var before = File.Exists(log) ? new FileInfo(log).Length : 0;

        // A post with no body gives FillPdfContent no booking, and the request is expected to fail
        // with a null reference.
        var response = await Service.Http.PostAsync("ConfirmationEmail/FillPdfContent", null);

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        // FileShare.ReadWrite lets the test open the log even while the site still has it open for
        // writing.
        using var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        reader.BaseStream.Seek(before, SeekOrigin.Begin);
        var added = reader.ReadToEnd();
        Assert.Contains("Message: Object reference not set", added);
        Assert.Contains("ConfirmationEmailController.FillPdfContent", added);
    }
}
