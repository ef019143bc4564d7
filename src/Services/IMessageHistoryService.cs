/*
 * Records message history entries, one at a time or as a list, and reports how many credits a chat
 * has used.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MidgarDL.Api.Models;

namespace MidgarDL.Api.Services
{
    public interface IMessageHistoryService
    {
        Task<long> Log(MessageHistory messageHistory);
        Task Log(List<MessageHistory> messageHistories);
        Task<long> GetUsedCreditsCount(long chatId);
    }
}
