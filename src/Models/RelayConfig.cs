namespace MidgarDL.Api.Models;

/// <summary>
/// Configuration settings for the relay service.
/// </summary>
public class RelayConfig
{
    public required string RelayUrl { get; set; }

    public required string Secret { get; set; }

    /// <summary>
    /// Value in seconds; the default is one hour.
    /// </summary>
    public int Expiry { get; set; } = 60 * 60;

    /// <summary>
    /// The whole hours of Expiry, so 3600 gives 1 and 90000 gives 25.
    /// </summary>
    public int ExpiryHours => (int)TimeSpan.FromSeconds(Expiry).TotalHours;
}
