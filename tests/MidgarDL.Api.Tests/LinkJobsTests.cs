/*
 * Runs the link flow end to end. FileServer serves reachable or 404 links on loopback, and a
 * BotApp with an activated chat receives them. The tests then read the recorded bot calls to check
 * reply text, parse mode, copy buttons and relay links, plus what was logged for credits.
 * AssertSigned recomputes the HMAC from the shared secret and checks that the expiry lies within a
 * minute below now plus Expiry.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace MidgarDL.Api.Tests;

/// <summary>
/// Serves download links on 127.0.0.1: every path answers 200 but those starting with /missing,
/// which answer 404.
/// </summary>
public sealed class FileServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public FileServer()
    {
        // FreePort binds port 0 so the OS picks an unused port, then releases it for this
        // listener.
        Url = $"http://127.0.0.1:{FreePort()}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        // Serve runs unawaited in the background for the life of the listener.
        _ = Serve();
    }

    public string Url { get; }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            var context = await _listener.GetContextAsync();
            // Only the path decides the status: /missing.zip gets 404 and /file.zip gets 200. No
            // body is written.
            context.Response.StatusCode = context.Request.Url!.AbsolutePath.StartsWith("/missing") ? 404 : 200;
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}

public class LinkJobsTests
{
    /// <summary>
    /// Stops at whitespace, a quote or a backtick, so relay links inside message text can be pulled
    /// out.
    /// </summary>
    private static readonly Regex RelayLink = new(@"https://relay\.test/dl\?[^\s'`]+");

    private static void AssertSigned(string relayLink, string originalUrl)
    {
        var query = HttpUtility.ParseQueryString(new Uri(relayLink).Query);
        Assert.Equal(originalUrl, query["url"]);
        var expires = long.Parse(query["expires"]!);
        // Expires should be about now plus 90000. The 60-second lower margin covers time spent
        // between signing and checking.
        Assert.InRange(expires - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), BotApp.Expiry - 60, BotApp.Expiry);
        var signature = Convert.ToHexStringLower(HMACSHA256.HashData(
            Encoding.UTF8.GetBytes(BotApp.Secret), Encoding.UTF8.GetBytes($"{originalUrl}|{expires}")));
        Assert.Equal(signature, query["signature"]);
    }

    [Fact]
    public async Task OneLink_GetsSignedRelayLinkOnCopyButton_AndIsLogged()
    {
        using var files = new FileServer();
        using var app = new BotApp();
        await app.Activate(42);
        var link = $"{files.Url}file.zip";

        await app.SendText(42, link);

        // The recording handler numbers sent messages from 1.
        var waitId = app.Telegram.Sent("sendMessage").ToList().FindIndex(m => (string)m["text"]! == "⌛️") + 1;
        // The "⌛️" wait message must be the one deleted. If it was the second sendMessage,
        // deleteMessage must name id 2.
        Assert.Equal(waitId, (int)app.Telegram.Sent("deleteMessage").Single()["message_id"]!);
        var reply = app.Telegram.Sent("sendMessage").Last();
        var text = (string)reply["text"]!;
        Assert.Contains("✅ Your download link is ready", text);
        // 90000 seconds / 3600 gives the 25 hours shown.
        Assert.Contains("Expires in 25 Hours", text);
        Assert.Contains("🌐 Website: 127.0.0.1", text);
        // The relay link travels in the first button's copy_text, not in the message text.
        AssertSigned((string)reply["reply_markup"]!["inline_keyboard"]![0]![0]!["copy_text"]!["text"]!, link);
        // One link gives exactly one logged row with a credit.
        Assert.Equal(1, app.Query(db => db.MessageHistories.Count(h => h.ChatId == 42 && h.AppliedCredit)));
    }

    [Fact]
    public async Task SeveralLinks_GetOneMarkdownMessage_AndCountAsCredits()
    {
        using var files = new FileServer();
        using var app = new BotApp();
        await app.Activate(42);
        string[] links = [$"{files.Url}a.zip", $"{files.Url}b.zip"];

        // The blank line between the links is dropped without an error, so two links give two
        // relay links.
        await app.SendText(42, $"{links[0]}\n\n{links[1]}");

        var reply = app.Telegram.Sent("sendMessage").Last();
        Assert.Equal("MarkdownV2", (string)reply["parse_mode"]!);
        var relayLinks = RelayLink.Matches((string)reply["text"]!).Select(m => m.Value).ToList();
        Assert.Equal(2, relayLinks.Count);
        AssertSigned(relayLinks[1], links[1]);

        await app.SendText(42, "/credits");

        // Both links used a credit, so the /credits reply ends in 2.
        Assert.EndsWith("2", (string)app.Telegram.Sent("sendMessage").Last()["text"]!);
    }

    [Fact]
    public async Task BadLines_GetErrorReplyNamingThem_AndNothingIsLogged()
    {
        using var files = new FileServer();
        using var app = new BotApp();
        await app.Activate(42);
        // Nothing listens on a port FreePort has just released, so this link fails with a
        // connection error instead of a status code.
        var unreachable = $"http://127.0.0.1:{FileServer.FreePort()}/gone.zip";
        var missing = $"{files.Url}missing.zip";

        // One good link among bad ones: the reply names only the bad lines, and no relay link is
        // made for the good one.
        await app.SendText(42, $"{files.Url}ok.zip\n{unreachable}\n{missing}\nnot a link");

        var text = (string)app.Telegram.Sent("sendMessage").Last()["text"]!;
        Assert.StartsWith("❌ Invalid download link", text);
        Assert.Contains(unreachable, text);
        Assert.Contains($"{missing}: 404", text);
        Assert.Contains("not a link", text);
        Assert.DoesNotContain("relay.test", text);
        // Nothing is logged when any line in the message fails.
        Assert.Equal(0, app.Query(db => db.MessageHistories.Count()));

        // Text with no link at all gets its own reply, different from a batch containing bad
        // links.
        await app.SendText(42, "just some words");

        Assert.Equal("❌ Please send me a valid download link", (string)app.Telegram.Sent("sendMessage").Last()["text"]!);
    }

    [Fact]
    public async Task RefusedCopyButton_FallsBackToHtmlLink()
    {
        using var files = new FileServer();
        using var app = new BotApp();
        await app.Activate(42);
        // Set after Activate so that only the link reply meets the refusal.
        app.Telegram.RefuseCopyButtons = true;
        var link = $"{files.Url}file.zip";

        await app.SendText(42, link);

        var reply = app.Telegram.Sent("sendMessage").Last();
        // After the 400, the reply is sent again in HTML mode with the relay link inside an
        // anchor.
        Assert.Equal("Html", (string)reply["parse_mode"]!);
        Assert.Contains(">Download link</a>", (string)reply["text"]!);
        AssertSigned(RelayLink.Match((string)reply["text"]!).Value, link);
    }
}
