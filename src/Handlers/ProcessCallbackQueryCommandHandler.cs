/*
 * Handles inline-keyboard button presses from Telegram. Only the configured super admin may act.
 * Callback data of the form "action|id" accepts or rejects that user through the user service, and
 * then the press is answered.
 */
using MediatR;
using MidgarDL.Api.Services;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.ReplyMarkups;

namespace MidgarDL.Api.Handlers;

public class ProcessCallbackQueryCommandHandler : IRequestHandler<ProcessCallbackQueryCommand>
{
    private readonly ITelegramBotClient _botClient;
    private readonly IUserService _userService;
    private readonly long _superAdminId;
    
    public ProcessCallbackQueryCommandHandler(ITelegramBotClient botClient, IUserService userService, IConfiguration configuration)
    {
        _botClient = botClient;
        _userService = userService;
        // A missing SuperAdmin key makes GetValue return 0.
        _superAdminId = configuration.GetValue<long>("SuperAdmin");
    }

    public async Task Handle(ProcessCallbackQueryCommand request, CancellationToken cancellationToken)
    {
        // Presses from anyone else return silently and leave the callback unanswered.
        if (_superAdminId != request.CallbackQuery.From.Id)
            return;
        
        // Data such as "accept-user|42" splits into the action and the id. Null data gives an
        // empty array, which the length check then rejects.
        var parts = request.CallbackQuery.Data?.Split("|") ?? [];
        if (parts.Length < 2)
        {
            await _botClient.AnswerCallbackQuery(request.CallbackQuery.Id, "Invalid Command", cancellationToken: cancellationToken);
            return;
        }
        
        switch (parts[0])
        {
            case "accept-user":
                if(long.TryParse(parts[1], out var userId))
                    await _userService.ChangeUserState(userId, true);
                break;
            case "reject-user":
                if(long.TryParse(parts[1], out var rejectUserId))
                    await _userService.ChangeUserState(rejectUserId, false);
                break;
        }

        // Unknown actions and unparsable ids also reach this line, so the same confirmation
        // appears even when no state changed.
        await _botClient.AnswerCallbackQuery(request.CallbackQuery.Id, "User state changed", cancellationToken: cancellationToken);
    }
}
