namespace MidgarDL.Api.Services
{
    /// <summary>
    /// Checks that a line is a reachable http or https download link.
    /// </summary>
    public class DownloadService : IDownloadService
    {
        private readonly HttpClient _httpClient;

        public DownloadService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// Blank lines give no message, so the caller drops them silently.
        /// </summary>
        public async Task<(bool valid, string message)> ValidateUrlAsync(string url)
        {
            url = url.Trim();
            if (url.Length == 0)
                return (false, null!);

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                return (false, $"{url}: not a http or https link");

            try
            {
                // Only the headers are read; the file itself is not downloaded.
                using var response = await _httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
                if (response.IsSuccessStatusCode)
                    return (true, null!);

                return (false, $"{url}: {(int)response.StatusCode} {response.ReasonPhrase}");
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                return (false, $"{url}: {ex.Message}");
            }
        }
    }
}
