// Stand-in for the mail relay API that MailManager posts its MessageDto to (an outside server).
// It sends nothing: each message it takes is stored in the outbox folder, one folder a message,
// as message.json (recipients, subject, body, attachment names) beside its attachments decoded to
// files. A message without a recipient is refused.
// Usage: MailApi [prefix, default http://127.0.0.1:8091/] [outbox folder, default ./outbox]
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8091/";
var outbox = Path.GetFullPath(args.Length > 1 ? args[1] : "outbox");
var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine($"Mail API stand-in listening on {prefix}, outbox {outbox}");

while (true)
{
    var context = listener.GetContext();
    var status = "Sent";
    try
    {
        using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
        var message = JsonNode.Parse(reader.ReadToEnd())!.AsObject();
        var to = message["To"] as JsonArray;
        if (to == null || to.Count == 0 || to.Any(address => string.IsNullOrWhiteSpace((string?)address)))
        {
            throw new InvalidDataException("the message has no recipient");
        }
        var folder = Path.Combine(outbox, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}");
        Directory.CreateDirectory(folder);
        foreach (var attachment in message["Attachments"] as JsonArray ?? new JsonArray())
        {
            var name = Path.GetFileName((string)attachment!["FileName"]!);
            File.WriteAllBytes(Path.Combine(folder, name), Convert.FromBase64String((string)attachment["FileContentBase64"]!));
            attachment.AsObject().Remove("FileContentBase64");
        }
        File.WriteAllText(Path.Combine(folder, "message.json"), message.ToJsonString());
        context.Response.StatusCode = 200;
    }
    catch (Exception ex)
    {
        status = "Refused: " + ex.Message;
        context.Response.StatusCode = 400;
    }
    var answer = Encoding.UTF8.GetBytes(new JsonObject { ["status"] = status }.ToJsonString());
    context.Response.ContentType = "application/json";
    context.Response.OutputStream.Write(answer);
    context.Response.Close();
}
