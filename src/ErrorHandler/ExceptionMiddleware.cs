/*
 * Wraps the rest of the request pipeline and logs any exception thrown there. When the error is a
 * BaseException with an ActorId, its text is sent to that Telegram chat through the bot client.
 * Other exceptions are first wrapped in a BaseException built from their message. The exception is
 * not rethrown.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using MidgarDL.Api.ErrorHandler.Exceptions;
using Telegram.Bot;
using Telegram.Bot.Types.Enums;

namespace MidgarDL.Api.ErrorHandler
{
    public class ExceptionMiddleware
    {
        private RequestDelegate _next;
        private readonly ITelegramBotClient _botClient;
        private readonly ILogger<ExceptionMiddleware> _logger;

        public ExceptionMiddleware(RequestDelegate next, ITelegramBotClient botClient, ILogger<ExceptionMiddleware> logger)
        {
            _next = next;
            _botClient = botClient;
            _logger = logger;
        }

        public async Task InvokeAsync(HttpContext httpContext)
        {
            try
            {
                await _next(httpContext);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Update handling failed");
                if (e is BaseException ex)
                {
                    await HandleExceptionAsync(ex);
                }
                else
                {
                    // A freshly built BaseException has no ActorId, so for these errors only the
                    // log entry is written.
                    await HandleExceptionAsync(new BaseException(e.Message));
                }
            }
        }

        private async Task HandleExceptionAsync(BaseException exception)
        {
            if (exception.ActorId.HasValue)
            {
                // Sends the inner Exception's message, not this exception's own Message.
                // ParseMode.None sends the text literally, so characters like '<' or '*' are not
                // treated as formatting.
                await _botClient.SendMessage(exception.ActorId.Value, exception.Exception.Message, ParseMode.None);
            }
        }
    }
}
