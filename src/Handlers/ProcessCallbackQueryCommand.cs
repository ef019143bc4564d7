using MediatR;
using Telegram.Bot.Types;

namespace MidgarDL.Api.Handlers;

/// <summary>
/// Wraps a button press so it can be sent through MediatR to its handler.
/// </summary>
public record ProcessCallbackQueryCommand(CallbackQuery CallbackQuery) : IRequest;
