using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using MidgarDL.Api.ErrorHandler.Exceptions;
using Telegram.Bot;
using Telegram.Bot.Types.Enums;

namespace MidgarDL.Api.ErrorHandler
{
    public class ExceptionMiddleware
    {
        private RequestDelegate _next;
        private readonly ITelegramBotClient _botClient;

        public ExceptionMiddleware(RequestDelegate next, ITelegramBotClient botClient)
        {
            _next = next;
            _botClient = botClient;
        }

        public async Task InvokeAsync(HttpContext httpContext)
        {
            try
            {
                await _next(httpContext);
            }
            catch (System.Exception e)
            {
                if (e is BaseException ex)
                {
                    await HandleExceptionAsync(ex);
                }
                else
                {
                    await HandleExceptionAsync(new BaseException(e.Message));
                }
            }
        }

        private async Task HandleExceptionAsync(BaseException exception)
        {
            if (exception.ActorId.HasValue)
            {
                await _botClient.SendMessage(exception.ActorId.Value, exception.Message, ParseMode.None);
            }
        }
    }
}
