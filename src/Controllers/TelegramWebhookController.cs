/*
 * Receives Telegram webhook POSTs at api/webhook, binds the JSON body to an Update and sends it
 * through MediatR as a HandleTelegramUpdateCommand. It replies 200 OK only after that handler
 * finishes.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using MidgarDL.Api.Handlers;
using Telegram.Bot.Types;

namespace MidgarDL.Api.Controllers
{
    [ApiController]
    [Route("api/webhook")]
    public class TelegramWebhookController : ControllerBase
    {
        private IMediator _mediator;

        public TelegramWebhookController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpPost]
        public async Task<IActionResult> Post([FromBody] Update update, CancellationToken cancellationToken)
        {
            // Exceptions from the handler propagate out of this action, so Ok is not reached when
            // handling fails.
            await _mediator.Send(new HandleTelegramUpdateCommand(update), cancellationToken);

            return Ok();
        }

    }
}
