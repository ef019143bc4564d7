using Microsoft.EntityFrameworkCore;
using MidgarDL.Api.ErrorHandler.Exceptions;
using MidgarDL.Api.Models;
using MidgarDL.Api.Models.Enum;
using MidgarDL.Api.Persistence.Repositories;

namespace MidgarDL.Api.Services
{
    /// <summary>
    /// Service for handling user-related operations.
    /// </summary>
    public class UserService : IUserService
    {
        /// <summary>
        /// Every write through this repository saves immediately, so each call below is its own
        /// database round trip.
        /// </summary>
        private readonly IUserRepository _userRepository;

        /// <summary>
        /// Constructor for UserService.
        /// </summary>
        /// <param name="userRepository"></param>
        public UserService(IUserRepository userRepository)
        {
            _userRepository = userRepository;
        }

        /// <summary>
        /// Adds a new user to the database.
        /// </summary>
        /// <param name="user"></param>
        /// <returns>Id of the new user</returns>
        public async Task<long> AddUser(User user)
        {
            var result = await _userRepository.AddAsync(user);
            return result.Id;
        }

        /// <summary>
        /// Gets a user by their unique identifier.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>A Task for User, that may be null</returns>
        public async Task<User?> GetUser(long id)
        {
            return await _userRepository.FirstOrDefaultAsync(c => c.Id == id);
        }

        /// <summary>
        /// Gets a user by their chat ID.
        /// </summary>
        /// <param name="chatId"></param>
        /// <returns>A Task for User, that may be null</returns>
        public async Task<User?> GetUserByChatId(long chatId)
        {
            return await _userRepository.FirstOrDefaultAsync(c => c.ChatId == chatId);
        }

        /// <summary>
        /// Changes the state of a user in the database based on their chat ID and desired state.
        /// </summary>
        /// <param name="chatId"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        /// <exception cref="NotFoundException">If user not found</exception>
        public async Task<bool> ChangeUserState(long chatId, bool state)
        {
            // The lookup is by chat id, not by the user's primary key.
            var user = await GetUserByChatId(chatId);

            // An unknown chat id throws rather than creating the user; registration happens only
            // in AddUser or CanUse.
            if (user == null)
                throw new NotFoundException("User not found");

            user.State = state ? UserStateEnum.Active : UserStateEnum.Inactive;

            await _userRepository.UpdateAsync(user);
            // Reaching this line means the update was saved, so the result is always true.
            return true;
        }

        /// <summary>
        /// Returns whether the chat may use the service, and whether this call has just registered
        /// it.
        /// </summary>
        public async Task<(bool allowed, bool isNew)> CanUse(long chatId)
        {
            // Only the state column is read; with no matching row this yields
            // default(UserStateEnum).
            var userState = await _userRepository.Where(c => c.ChatId == chatId)
                .Select(c => c.State)
                .FirstOrDefaultAsync();

            // A default state is taken to mean "no such user", so the default enum value is never
            // treated as a stored state.
            if (userState != default(UserStateEnum))
                return (userState == UserStateEnum.Active, false);

            // First contact registers the chat as inactive, so it cannot use the service until
            // activated through ChangeUserState.
            var newUser = new User
            {
                ChatId = chatId,
                State = UserStateEnum.Inactive
            };
            await _userRepository.AddAsync(newUser);

            return (false, true);
        }
    }
}
