namespace ObdaLia.Models;

/// <summary>
/// The licence a request is about: licence code, program code and version, and whether the seat
/// may be shared (workstation licence otherwise).
/// </summary>
public record License(string LicenseCode, string ProgramCode, string ProgramVersion, bool Shareable);
