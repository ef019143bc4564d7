/*
 * Wraps the message-history repository. Log stores one row and returns its Id, or stores a whole
 * list in one call. GetUsedCreditsCount counts a chat's rows that applied a credit.
 */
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
        private readonly IMessageHistoryRepository _messageHistoryRepository;

        public MessageHistoryService(IMessageHistoryRepository messageHistoryRepository)
        {
            _messageHistoryRepository = messageHistoryRepository;
        }

        public async Task<long> Log(MessageHistory messageHistory)
        {
            var result = await _messageHistoryRepository.AddAsync(messageHistory);
            // The Id is read from the entity that AddAsync hands back.
            return result.Id;
        }

        public async Task Log(List<MessageHistory> messageHistories)
        {
            await _messageHistoryRepository.AddRangeAsync(messageHistories);
        }

        public async Task<long> GetUsedCreditsCount(long chatId)
        {
            // Only rows with AppliedCredit set count, so logged exchanges without a credit leave
            // the total alone. A chat with no rows gives 0.
            return await _messageHistoryRepository.Where(c => c.ChatId == chatId && c.AppliedCredit).LongCountAsync();
        }
    }
}
