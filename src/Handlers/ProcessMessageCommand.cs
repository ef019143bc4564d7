/*
 * Turns a chat message of one or more links into relay download links and replies in Telegram. The
 * text must first parse as an absolute http or https URI. Each line is then validated by the
 * download service and, if valid, becomes a relay link plus a history record. Links are sent only
 * when no line produced an error message. A single link goes out with a copy button; several are
 * packed into MarkdownV2 code blocks spread over as many messages as needed.
 */
using MediatR;
using MidgarDL.Api.Models;
using MidgarDL.Api.Services;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

namespace MidgarDL.Api.Handlers;

public record ProcessMessageCommand(long ChatId, string Text) : IRequest;

public class MessageCommandHandler : IRequestHandler<ProcessMessageCommand>
{
    private readonly ITelegramBotClient _botClient;
    private readonly IDownloadService _downloadService;
    private readonly IMessageHistoryService _messageHistoryService;
    private readonly IRelayLinkService _relayLinkService;
    private readonly ILogger<MessageCommandHandler> _logger;
    /// <summary>
    /// Supplies ExpiryHours, which is shown only as text in the reply.
    /// </summary>
    private readonly RelayConfig _relayConfig;
    
    public MessageCommandHandler(ITelegramBotClient botClient, IDownloadService downloadService, IMessageHistoryService messageHistoryService, IRelayLinkService relayLinkService, ILogger<MessageCommandHandler> logger, RelayConfig relayConfig)
    {
        _botClient = botClient;
        _downloadService = downloadService;
        _messageHistoryService = messageHistoryService;
        _relayLinkService = relayLinkService;
        _logger = logger;
        _relayConfig = relayConfig;
    }

    public async Task Handle(ProcessMessageCommand request, CancellationToken cancellationToken)
    {
        if(_logger.IsEnabled(LogLevel.Information))
            _logger.LogInformation("Processing message: {RequestText}; ChatId: {ChatId}", request.Text, request.ChatId);

        // The check applies to the whole text, not to each line. The parsed uri is reused later
        // for the host shown in a single-link reply.
        if (!Uri.TryCreate(request.Text, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            await _botClient.SendMessage(request.ChatId, "❌ Please send me a valid download link", cancellationToken: cancellationToken);
            return;
        }

        // An hourglass placeholder is shown while the lines are validated.
        var waitMessage = await _botClient.SendMessage(request.ChatId, "⌛️", cancellationToken: cancellationToken);

        // Lines are split on \n only, so with CRLF text every line except the last keeps a
        // trailing \r.
        var urls = request.Text.Split("\n");
        List<string> downloadLinks = [];
        List<string> errors = [];
        List<MessageHistory> messageHistory = [];
        foreach (var url in urls)
        {
            // Lines are validated one at a time, each check awaited before the next.
            var (isValid, errorMessage) = await _downloadService.ValidateUrlAsync(url);

            if (!isValid)
            {
                // An invalid line with no message adds nothing to errors, so it is skipped
                // silently when other lines produced links.
                if(errorMessage != null) errors.Add(errorMessage);
                continue;
            }

            var relayLink = _relayLinkService.GenerateLink(url);
            
            messageHistory.Add(new MessageHistory
            {
                ChatId = request.ChatId,
                Message = url,
                AppliedCredit = true,
                Response = relayLink,
                Timestamp = DateTime.UtcNow
            });
            downloadLinks.Add(relayLink);
        }

        // The placeholder is removed before either outcome, including the error reply.
        await _botClient.DeleteMessage(request.ChatId, waitMessage.MessageId, cancellationToken);

        // A single failed line sends only the error reply, so any relay links made for the other
        // lines are neither sent nor logged.
        if (downloadLinks.Count == 0 || errors.Count > 0)
        {
            errors.Insert(0, "❌ Invalid download link");
            var errorMessage = string.Join("\n", errors);
            await _botClient.SendMessage(request.ChatId, errorMessage, cancellationToken: cancellationToken);
            return;
        }

        // Only the links to be sent are logged, all in one batch.
        await _messageHistoryService.Log(messageHistory);
        
        var replyText = $"✅ Your download link is ready\n\n⏲️ Expires in {_relayConfig.ExpiryHours} Hours";

        // Only a single-link reply names the site, using the host parsed from the whole text.
        if (downloadLinks.Count == 1) 
            replyText += $"\n\n🌐 Website: {uri.Host}";

        try
        {
            if (downloadLinks.Count == 1)
            {
                // If the API rejects this copy button, the catch below falls back to an HTML link.
                var copyButton = new CopyTextButton { Text = downloadLinks[0] };
                await _botClient.SendMessage(request.ChatId, replyText,
                    replyMarkup: new InlineKeyboardMarkup(new InlineKeyboardButton("Click to Copy", copyButton)),
                    cancellationToken: cancellationToken);
            }
            else
            {
                // Links are packed into chunks of at most 3800 characters before formatting, each
                // link followed by \n.
                List<string> chunks = [];
                var currentChunk = "";

                foreach (var link in downloadLinks)
                {
                    // Example: links of 1000 characters take 1001 with the newline, so three fit
                    // (3003) and a fourth (4004) starts a new chunk.
                    if ((currentChunk + link + "\n").Length > 3800)
                    {
                        chunks.Add(currentChunk);
                        currentChunk = "";
                    }
                    currentChunk += link + "\n";
                }
                
                // With at least one link the final chunk ends in a link, so it is never empty
                // here.
                if (!string.IsNullOrEmpty(currentChunk))
                    chunks.Add(currentChunk);

                var useDefaultReplyText = true;
                foreach (var chunk in chunks)
                {
                    // Each chunk is wrapped in a fenced code block for MarkdownV2.
                    var formattedText = $"☁️ Links:\n```\n{chunk}\n```";
                    // Only the first message carries the ready text and expiry; later ones carry
                    // just the links block.
                    if(useDefaultReplyText) formattedText = $"{replyText}\n\n{formattedText}";
                    await _botClient.SendMessage(request.ChatId, formattedText, parseMode: ParseMode.MarkdownV2,
                        cancellationToken: cancellationToken);
                    useDefaultReplyText = false;
                }
            }
        }
        catch(Telegram.Bot.Exceptions.ApiRequestException ex)
        {
            // The error is recognised by its message text. The fallback sends downloadLinks[0] as
            // an HTML anchor under the same reply text.
            if (ex.Message.Contains("BUTTON_COPY_TEXT_INVALID"))
            {
                await _botClient.SendMessage(request.ChatId, $"{replyText}\n\n☁️ <a href='{downloadLinks[0]}'>Download link</a>", parseMode: ParseMode.Html, cancellationToken: cancellationToken);
            }
            else
            {
                // Any other API error is written to the console and rethrown to the caller.
                Console.WriteLine(ex);
                throw;
            }
        }
    }
}
