/*
 * User rows get every query and write from the generic Repository base.
 */
using MidgarDL.Api.Models;

namespace MidgarDL.Api.Persistence.Repositories
{
    public class UserRepository : Repository<User>, IUserRepository
    {
        public UserRepository(ApplicationDbContext context) : base(context)
        {
        }
    }
}
