/*
 * Gives User rows their own repository type, adding no members.
 */
using MidgarDL.Api.Models;

namespace MidgarDL.Api.Persistence.Repositories
{
    public interface IUserRepository : IRepository<User>
    {
    }
}
