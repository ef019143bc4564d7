/*
 * User lifecycle states, numbered from 1, so the default value 0 matches no named state.
 */
namespace MidgarDL.Api.Models.Enum
{
    public enum UserStateEnum
    {
        Registered = 1,
        Active = 2,
        Inactive = 3
    }
}
