// Stand-in for Telegram's Bot API server, which can't be reached here. It answers the methods
// MidgarDL.Api calls (sendMessage, deleteMessage, answerCallbackQuery, setWebhook) from the request
// and prints each call on one line, so a person can read what the bot sent.
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var messageId = 0;

app.MapPost("/bot{token}/{method}", async (string method, HttpRequest request) =>
{
    var body = await new StreamReader(request.Body).ReadToEndAsync();
    Console.WriteLine($"{method} {body}");
    var json = body.Length > 0 ? JsonNode.Parse(body) : null;

    switch (method)
    {
        case "sendMessage":
            var copyTooLong = json?["reply_markup"]?["inline_keyboard"]?.AsArray()
                .SelectMany(row => row!.AsArray())
                .Any(button => button?["copy_text"]?["text"]?.GetValue<string>().Length > 256) ?? false;
            if (copyTooLong)
                return Results.Json(new { ok = false, error_code = 400, description = "Bad Request: BUTTON_COPY_TEXT_INVALID" }, statusCode: 400);
            return Results.Json(new
            {
                ok = true,
                result = new
                {
                    message_id = Interlocked.Increment(ref messageId),
                    date = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    chat = new { id = json?["chat_id"]?.DeepClone(), type = "private" },
                    text = json?["text"]?.GetValue<string>()
                }
            });
        case "deleteMessage":
        case "answerCallbackQuery":
        case "setWebhook":
            return Results.Json(new { ok = true, result = true });
        default:
            return Results.Json(new { ok = false, error_code = 404, description = "Not Found" }, statusCode: 404);
    }
});

app.Run();
