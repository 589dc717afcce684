using ObdaLia.Models;

namespace ObdaLia.NativeMethods;

/// <summary>
/// The calls into the native licence library.
/// </summary>
public interface INativeMethods
{
    void Init();
    void DeInit();
    List<GetLicenseResult> GetLicense2(string licenseCode, string programCode);
    LicenseResult SetLicense(string licenseCode, string programCode, string version, string userName, string hostName, string userId, bool shareable);
    LicenseResult FreeLicense(string licenseCode, string programCode, string userName, string hostName, string userId);
    void SetLogPath(string path);
    void SetTokenPath(string path);
    /// <summary>
    /// inhalt is a string here but a raw pointer in the native GetLizInfo, so an implementation
    /// must convert between them.
    /// </summary>
    LicenseResult GetLicenseInfo(string eintrag, string inhalt);
    LicenseResult SetLicenseRevenue(string licenseCode, string programCode, int month, int year, double revenue);
    /// <summary>
    /// Takes a long, while ILicenseManager passes feature maps as int?. An int widens to long
    /// without loss.
    /// </summary>
    bool IsBitSet(long value, int index);
}
