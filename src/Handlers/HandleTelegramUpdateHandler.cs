/*
 * Handles every incoming Telegram update. For message updates it first asks IUserService whether
 * the chat may use the bot. A new chat triggers an alert to the configured super admin with Accept
 * and Reject buttons, and a chat that is not allowed is dropped. Allowed text messages go to
 * ProcessBotCommand or ProcessMessageCommand, depending on a leading slash. Callback queries go to
 * ProcessCallbackQueryCommand and skip the access check, because such updates carry no Message.
 * Other update types are ignored.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MidgarDL.Api.Services;
using Telegram.Bot;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;

namespace MidgarDL.Api.Handlers
{
    public class HandleTelegramUpdateHandler : IRequestHandler<HandleTelegramUpdateCommand>
    {
        private IMediator _mediator;
        private ITelegramBotClient _botClient;
        private IUserService _userService;

        private ILogger<HandleTelegramUpdateHandler> _logger;
        private readonly long _superAdminId;

        public HandleTelegramUpdateHandler(IMediator mediator, IConfiguration configuration, ITelegramBotClient botClient, IUserService userService, ILogger<HandleTelegramUpdateHandler> logger)
        {
            _mediator = mediator;
            _botClient = botClient;
            _userService = userService;
            _logger = logger;
            // GetValue<long> yields 0 when the SuperAdmin key is missing.
            _superAdminId = configuration.GetValue<long>("SuperAdmin");
        }

        public async Task Handle(HandleTelegramUpdateCommand request, CancellationToken cancellationToken)
        {
            if (_logger.IsEnabled(LogLevel.Information))
            {
                _logger.LogInformation("Message Received");
            }

            var update = request.Update;

            if (update.Message is not null)
            {
                var (isAllowed, isNewUser) = await _userService.CanUse(update.Message.Chat.Id);

                // The admin alert is sent before the access check, so a new chat is announced even
                // when it is not yet allowed.
                if (isNewUser)
                {
                    // Callback data reads like "accept-user|12345", with the chat id after the
                    // pipe. The name is HTML-encoded because of ParseMode.Html, and the chat id
                    // stands in when From is null.
                    await _botClient.SendMessage(_superAdminId,
                        "✅ New user joined!\n\n" +
                        $"🆔 User: <a href='tg://user?id={update.Message.Chat.Id}'>{WebUtility.HtmlEncode(update.Message.From?.FirstName ?? update.Message.Chat.Id.ToString())}</a>",
                        parseMode: ParseMode.Html,
                        replyMarkup: new InlineKeyboardMarkup(new[]
                        {
                            new InlineKeyboardButton("Accept", $"accept-user|{update.Message.Chat.Id}"),
                            new InlineKeyboardButton("Reject", $"reject-user|{update.Message.Chat.Id}")
                        }),
                        cancellationToken: cancellationToken);
                }

                // Blocked chats stop here, so none of their messages reach the command or message
                // handlers.
                if (!isAllowed) return;
            }

            // Handle Bot Commands (start with '/')
            if (update.Type == UpdateType.Message && update.Message?.Text != null)
            {
                var message = update.Message.Text;
                var chatId = update.Message.Chat.Id;

                // "/start" goes to ProcessBotCommand and "hello" goes to ProcessMessageCommand.
                // Non-text messages such as photos fall through both branches.
                if (message.StartsWith('/'))
                {
                    await _mediator.Send(new ProcessBotCommand(chatId, message), cancellationToken);
                }
                else
                {
                    await _mediator.Send(new ProcessMessageCommand(chatId, message), cancellationToken);
                }
            }
            // Handle Callback Queries (Button Clicks)
            else if (update.Type == UpdateType.CallbackQuery)
            {
                // Guards against a CallbackQuery-typed update whose payload is missing.
                if (update.CallbackQuery is null)
                {
                    return;
                }

                await _mediator.Send(new ProcessCallbackQueryCommand(update.CallbackQuery), cancellationToken);
            }
        }
    }
}
