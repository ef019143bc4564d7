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
    /// TimeSpan.Hours is only the hours part (0 to 23), so 3600 gives 1 and 90000 (25 hours) also
    /// gives 1.
    /// </summary>
    public int ExpiryHours => TimeSpan.FromSeconds(Expiry).Hours;
}
