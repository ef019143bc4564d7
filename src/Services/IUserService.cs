/*
 * Manages users by id or chat id. CanUse reports whether the chat may use the bot and whether it
 * is new.
 */
using System.Threading.Tasks;
using MidgarDL.Api.Models;

namespace MidgarDL.Api.Services
{
    public interface IUserService
    {
        Task<long> AddUser(User user);
        Task<User> GetUser(long id);
        Task<User> GetUserByChatId(long chatId);
        Task<bool> ChangeUserState(long chatId, bool state);
        Task<(bool allowed, bool isNew)> CanUse(long chatId);
    }
}
