/*
 * Stored row linking a chat ID to its usage state.
 */
using MidgarDL.Api.Models.Enum;

namespace MidgarDL.Api.Models
{
    public class User
    {
        public long Id { get; set; }

        public long ChatId { get; set; }

        public UserStateEnum State { get; set; }
    }
}
