/*
 * Wraps one incoming Telegram update as a MediatR request with no result.
 */
using MediatR;
using Telegram.Bot.Types;

namespace MidgarDL.Api.Handlers;

public record HandleTelegramUpdateCommand(Update Update) : IRequest;
