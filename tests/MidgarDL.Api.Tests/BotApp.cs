/*
 * Test host for the bot. RecordingTelegramHandler sits under the bot client's "telegram"
 * HttpClient, logs every bot API call with its JSON body and answers success. BotApp boots the
 * real Program against a fresh SQLite file with fixed settings. Tests post updates to the webhook
 * through SendText and Press, read what the bot sent through Telegram.Sent, and check the database
 * through Query. Link tests must call Activate first, since it registers a chat and has the super
 * admin accept it.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using MidgarDL.Api.Models;
using MidgarDL.Api.Persistence;

namespace MidgarDL.Api.Tests;

/// <summary>
/// Takes the place of Telegram's Bot API server under TelegramBotClient: records each call and
/// answers as Telegram does.
/// </summary>
public class RecordingTelegramHandler : HttpMessageHandler
{
    /// <summary>
    /// Incremented atomically for each sendMessage, so the first message sent in a test gets id 1.
    /// </summary>
    private int _messageId;

    /// <summary>
    /// Every call in arrival order. SendAsync adds to it under a lock on the list itself.
    /// </summary>
    public List<(string Method, JsonNode Body)> Calls { get; } = [];

    /// <summary>
    /// When set, any sendMessage whose body contains copy_text gets a 400 answer instead of a
    /// message.
    /// </summary>
    public bool RefuseCopyButtons { get; set; }

    public IEnumerable<JsonNode> Sent(string method) => Calls.Where(c => c.Method == method).Select(c => c.Body);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The method is the last URI segment, so ".../botTOKEN/sendMessage" gives "sendMessage".
        var method = request.RequestUri!.Segments[^1];
        var body = JsonNode.Parse(await request.Content!.ReadAsStringAsync(cancellationToken))!;
        lock (Calls) Calls.Add((method, body));

        if (method == "sendMessage" && RefuseCopyButtons && body.ToJsonString().Contains("copy_text"))
            return Answer(HttpStatusCode.BadRequest, """{"ok":false,"error_code":400,"description":"Bad Request: BUTTON_COPY_TEXT_INVALID"}""");

        // sendMessage gets back a message echoing the chat id and text. Every other method gets
        // result true.
        var result = method == "sendMessage"
            ? new JsonObject
            {
                ["message_id"] = Interlocked.Increment(ref _messageId),
                ["date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["chat"] = new JsonObject { ["id"] = body["chat_id"]!.DeepClone(), ["type"] = "private" },
                ["text"] = body["text"]!.DeepClone()
            }
            : (JsonNode)true;
        return Answer(HttpStatusCode.OK, new JsonObject { ["ok"] = true, ["result"] = result }.ToJsonString());
    }

    private static HttpResponseMessage Answer(HttpStatusCode code, string json) =>
        new(code) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
}

/// <summary>
/// The real program on a temporary database file, with Telegram replaced by the recording handler.
/// </summary>
public class BotApp : WebApplicationFactory<Program>
{
    /// <summary>
    /// These values are fed into the configuration below, so tests can check against them. Expiry
    /// is 90000 seconds, which is 25 hours.
    /// </summary>
    public const long SuperAdmin = 1000;
    public const int Expiry = 90000;
    public const string Secret = "test-secret";

    /// <summary>
    /// A new file per instance keeps tests from sharing users or history.
    /// </summary>
    private readonly string _database = Path.Combine(Path.GetTempPath(), $"midgardl-{Guid.NewGuid()}.db");
    private int _updateId;

    public RecordingTelegramHandler Telegram { get; } = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Pooling=False means no pooled connection keeps the file open when Dispose deletes it.
        builder.UseSetting("ConnectionStrings:Default", $"Data Source={_database};Pooling=False");
        builder.UseSetting("BotToken", "123456:test");
        builder.UseSetting("WebhookUrl", "http://localhost/api/webhook");
        builder.UseSetting("SuperAdmin", SuperAdmin.ToString());
        builder.UseSetting("RelayConfig:RelayUrl", "https://relay.test/dl");
        builder.UseSetting("RelayConfig:Secret", Secret);
        builder.UseSetting("RelayConfig:Expiry", Expiry.ToString());
        // Puts the recording handler under the named client Program builds the bot on, so every
        // bot API call lands in Telegram.Calls.
        builder.ConfigureTestServices(services =>
            services.AddHttpClient("telegram").ConfigurePrimaryHttpMessageHandler(() => Telegram));
    }

    public Task<HttpResponseMessage> Post(object update) =>
        CreateClient().PostAsJsonAsync("api/webhook", update);

    /// <summary>
    /// Each update takes the next update_id, which is reused as the message id. The sender is the
    /// chat itself, as in a private chat.
    /// </summary>
    public Task<HttpResponseMessage> SendText(long chatId, string text) => Post(new
    {
        update_id = ++_updateId,
        message = new
        {
            message_id = _updateId,
            date = 1765600000,
            chat = new { id = chatId, type = "private" },
            from = new { id = chatId, is_bot = false, first_name = "Ann" },
            text
        }
    });

    /// <summary>
    /// A callback query carries no message, only the presser's id and a data string such as
    /// "accept-user|42".
    /// </summary>
    public Task<HttpResponseMessage> Press(long fromId, string data) => Post(new
    {
        update_id = ++_updateId,
        callback_query = new
        {
            id = $"cb{_updateId}",
            from = new { id = fromId, is_bot = false, first_name = "Admin" },
            chat_instance = "1",
            data
        }
    });

    /// <summary>
    /// Registers the chat and has the super admin accept it, as a new user would be let in.
    /// </summary>
    public async Task Activate(long chatId)
    {
        await SendText(chatId, "hello");
        await Press(SuperAdmin, $"accept-user|{chatId}");
    }

    /// <summary>
    /// Each query uses a fresh scope and DbContext, so it sees what the app has saved, not cached
    /// entities.
    /// </summary>
    public T Query<T>(Func<ApplicationDbContext, T> query)
    {
        using var scope = Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
    }

    public User? UserOf(long chatId) => Query(db => db.Users.SingleOrDefault(u => u.ChatId == chatId));

    /// <summary>
    /// The host is disposed first so the database file is released before it is deleted.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        File.Delete(_database);
    }
}
