/*
 * Checks whether a URL is usable, returning a validity flag with an explanatory message.
 */
using System.Threading.Tasks;

namespace MidgarDL.Api.Services
{
    public interface IDownloadService
    {
        Task<(bool valid, string message)> ValidateUrlAsync(string url);
    }
}
