using System.Diagnostics;
using System.Text.Json.Nodes;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// The started service (./start.sh) and what it leaves behind: the mail stand-in's outbox, the
/// site's folders.
/// </summary>
internal static class Service
{
    public static readonly HttpClient Http = new() { BaseAddress = new Uri("http://127.0.0.1:8090/"), Timeout = TimeSpan.FromMinutes(5) };

    public static readonly string Root = FindRoot(AppContext.BaseDirectory);

    public static string Site(string path) => Path.Combine(Root, "src", path);

    /// <summary>Rows of the email log, as api/v1/EmailDetails answers a query.</summary>
    public static async Task<JsonArray> EmailLog(string query) =>
        JsonNode.Parse(await Http.GetStringAsync("api/v1/EmailDetails/" + query))!.AsArray();

    public static string NewAddress() => $"guest-{Guid.NewGuid():N}@mail.example";

    /// <summary>The folder of the one mail that reached the outbox for this recipient.</summary>
    public static string MailFolder(string recipient)
    {
        var folders = Directory.GetDirectories(Path.Combine(Root, "outbox"))
            .Where(folder => Message(folder)["To"]!.AsArray().Any(to => (string?)to == recipient))
            .ToList();
        Assert.Single(folders);
        return folders[0];
    }

    public static JsonObject Message(string mailFolder) =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(mailFolder, "message.json")))!.AsObject();

    /// <summary>The text of a PDF, through poppler's pdftotext.</summary>
    public static string PdfText(string path)
    {
        Assert.StartsWith("%PDF", File.ReadAllText(path)[..4]);
        using var process = Process.Start(new ProcessStartInfo("pdftotext", $"-layout \"{path}\" -") { RedirectStandardOutput = true })!;
        var text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return text;
    }

    private static string FindRoot(string folder) =>
        File.Exists(Path.Combine(folder, "start.sh")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/'))!);
}
