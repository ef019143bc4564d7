/*
 * Builds relay links. The original URL and an expiry Expiry seconds from now are signed with
 * HMAC-SHA256 under the configured secret. All three go into the relay URL's query so the relay
 * can recheck them.
 */
using System.Security.Cryptography;
using System.Text;
using MidgarDL.Api.Models;

namespace MidgarDL.Api.Services
{
    /// <summary>
    /// Makes signed, expiring relay links, so the relay can check a link and its expiry.
    /// </summary>
    public class RelayLinkService : IRelayLinkService
    {
        private readonly RelayConfig _relayConfig;

        public RelayLinkService(RelayConfig relayConfig)
        {
            _relayConfig = relayConfig;
        }

        public string GenerateLink(string originalUrl)
        {
            var expires = DateTimeOffset.UtcNow.AddSeconds(_relayConfig.Expiry).ToUnixTimeSeconds();
            // The signed text is "{url}|{expires}" with the unescaped URL, so a checker must
            // rebuild exactly that string.
            var signature = Convert.ToHexStringLower(HMACSHA256.HashData(
                Encoding.UTF8.GetBytes(_relayConfig.Secret), Encoding.UTF8.GetBytes($"{originalUrl}|{expires}")));

            // Only the URL needs escaping, because expires is digits and the signature is
            // lowercase hex.
            return $"{_relayConfig.RelayUrl}?url={Uri.EscapeDataString(originalUrl)}&expires={expires}&signature={signature}";
        }
    }
}
