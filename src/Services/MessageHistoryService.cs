using Microsoft.EntityFrameworkCore;
using MidgarDL.Api.Models;
using MidgarDL.Api.Persistence.Repositories;

namespace MidgarDL.Api.Services
{
    /// <summary>
    /// Service for logging exchanges and counting the credits they used.
    /// </summary>
    public class MessageHistoryService : IMessageHistoryService
    {
        private readonly IMessageHistoryRepository _context;

        public MessageHistoryService(IMessageHistoryRepository messageHistoryRepository)
        {
            _context = messageHistoryRepository;
        }

        public async Task<long> Log(MessageHistory messageHistory)
        {
            var result = await _context.AddAsync(messageHistory);
            return result.Id;
        }

        public async Task Log(List<MessageHistory> messageHistories)
        {
            await _context.AddRangeAsync(messageHistories);
        }

        public async Task<long> GetUsedCreditsCount(long chatId)
        {
            return await _context.Where(c => c.ChatId == chatId && c.AppliedCredit).LongCountAsync();
        }
    }
}
