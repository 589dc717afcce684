namespace ObdaLia.Models;

/// <summary>
/// Result of a native licence call: success, the native error text and the native return code.
/// </summary>
public record LicenseResult
{
    public bool Success { get; set; }
    public string? Errortext { get; set; }
    public uint ErrorCode { get; set; }
}
