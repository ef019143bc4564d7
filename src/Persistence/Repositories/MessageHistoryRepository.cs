/*
 * Inherits all querying and saving of MessageHistory rows from the generic Repository base.
 */
using MidgarDL.Api.Models;

namespace MidgarDL.Api.Persistence.Repositories
{
    public class MessageHistoryRepository : Repository<MessageHistory>, IMessageHistoryRepository
    {
        public MessageHistoryRepository(ApplicationDbContext context) : base(context)
        {
        }
    }
}
