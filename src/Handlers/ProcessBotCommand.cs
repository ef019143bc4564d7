/*
 * Turns a chat's command into one reply. MediatR delivers a ProcessBotCommand to
 * BotCommandHandler, which picks the reply text by the message's first space-separated word and
 * sends it back to the same chat through the bot client.
 */
using MediatR;
using MidgarDL.Api.Services;
using Telegram.Bot;

namespace MidgarDL.Api.Handlers;

public record ProcessBotCommand(long ChatId, string Text) : IRequest;

/// <summary>
/// Answers bot commands (text starting with '/') from allowed users.
/// </summary>
public class BotCommandHandler : IRequestHandler<ProcessBotCommand>
{
    private readonly ITelegramBotClient _botClient;
    private readonly IMessageHistoryService _messageHistoryService;

    public BotCommandHandler(ITelegramBotClient botClient, IMessageHistoryService messageHistoryService)
    {
        _botClient = botClient;
        _messageHistoryService = messageHistoryService;
    }

    public async Task Handle(ProcessBotCommand request, CancellationToken cancellationToken)
    {
        // Matching is exact on the first word only, so "/credits please" still counts as /credits,
        // but "/Start" falls to the unknown reply.
        var replyText = request.Text.Split(' ')[0] switch
        {
            "/start" => "👋 Welcome! Send me a download link and I will send you back a relay link.",
            "/credits" => $"💳 Used credits: {await _messageHistoryService.GetUsedCreditsCount(request.ChatId)}",
            _ => "❌ Unknown command"
        };

        await _botClient.SendMessage(request.ChatId, replyText, cancellationToken: cancellationToken);
    }
}
