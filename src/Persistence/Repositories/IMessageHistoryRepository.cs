/*
 * Gives MessageHistory rows their own repository type, adding no members.
 */
using MidgarDL.Api.Models;

namespace MidgarDL.Api.Persistence.Repositories
{
    public interface IMessageHistoryRepository : IRepository<MessageHistory>
    {
    }
}
