/*
 * Builds a relay link string from an original URL.
 */
namespace MidgarDL.Api.Services
{
    public interface IRelayLinkService
    {
        string GenerateLink(string originalUrl);
    }
}
