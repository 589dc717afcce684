using ObdaLia.Models;

namespace ObdaLia;

/// <summary>
/// The public surface of LicenseManager.
/// </summary>
public interface ILicenseManager : IDisposable
{
    event EventHandler<LicenseResult>? OnResult;
    List<GetLicenseResult> GetLicense(License license);
    bool BookLicense(License license, string userName, string hostName, string userId);
    bool FreeLicense(License license, string userName, string hostName, string userId);
    /// <summary>
    /// percent defaults to 100. This overload takes no month or year; the next one names them
    /// explicitly.
    /// </summary>
    bool AddRevenue(License license, double amount, double percent = 100);
    bool AddRevenue(License license, double amount, double percent, int month, int year);
    /// <summary>
    /// Both arguments are nullable, as in the member below, so a missing map or index can be passed
    /// without checking first.
    /// </summary>
    bool CheckBitSet(int? featureMap, int? bitIndex);
    bool CheckBitSetManuell(int? featureMap, int? bitIndex);
    bool FeatureMapContains(int? featureMap, int? flags);
    void SetLogPath(string path);
    void SetTokenPath(string path);
    void Close();
}
