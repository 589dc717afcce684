using ObdaLia;
using ObdaLia.Models;
using ObdaLia.NativeMethods;

namespace TicketsystemAPI.Tests;

public class LicenseManagerTests
{
    /// <summary>
    /// Native layer that books by the given rule and counts the calls.
    /// </summary>
    private class FakeNative(Func<LicenseResult> book) : INativeMethods
    {
        public int Calls;
        public void Init() { }
        public void DeInit() { }
        public List<GetLicenseResult> GetLicense2(string licenseCode, string programCode) { Calls++; return [new GetLicenseResult { FeatureMAP1 = 1 }]; }
        public LicenseResult SetLicense(string licenseCode, string programCode, string version, string userName, string hostName, string userId, bool shareable) { Calls++; return book(); }
        public LicenseResult FreeLicense(string licenseCode, string programCode, string userName, string hostName, string userId) => throw new NotSupportedException();
        public void SetLogPath(string path) { }
        public void SetTokenPath(string path) { }
        public LicenseResult GetLicenseInfo(string eintrag, string inhalt) => throw new NotSupportedException();
        public LicenseResult SetLicenseRevenue(string licenseCode, string programCode, int month, int year, double revenue) => throw new NotSupportedException();
        public bool IsBitSet(long value, int index) => (value & (1L << index)) != 0;
    }

    private static readonly License Licence = new("code", "6969", "1", true);

    [Fact]
    public void BookingFailsOnIncompleteRequestsAndOnNativeRefusalOrError()
    {
        var results = new List<LicenseResult>();
        var refusing = new FakeNative(() => new LicenseResult { Success = false, Errortext = "keine Lizenz frei", ErrorCode = 7 });
        var failing = new FakeNative(() => throw new InvalidOperationException("DLL kaputt"));
        var booking = new FakeNative(() => new LicenseResult { Success = true });
        using var withRefusal = LicenseManager.Create(refusing);
        using var withError = LicenseManager.Create(failing);
        using var withBooking = LicenseManager.Create(booking);
        withRefusal.OnResult += (_, r) => results.Add(r);
        withError.OnResult += (_, r) => results.Add(r);

        Assert.False(withRefusal.BookLicense(Licence, " ", "host", "1"));
        Assert.Equal(0, refusing.Calls);
        Assert.False(withRefusal.BookLicense(Licence, "erika", "host", "1"));
        Assert.False(withError.BookLicense(Licence, "erika", "host", "1"));
        Assert.True(withBooking.BookLicense(Licence, "erika", "host", "1"));

        Assert.Equal(["Problem beim buchen der Lizenz. Möglicherweise sind nicht alle Felder gesetzt", "keine Lizenz frei", "DLL kaputt"], results.Select(r => r.Errortext));
        Assert.Empty(withBooking.GetLicense(new License("", "6969", "1", true)));
        Assert.True(withBooking.CheckBitSet(withBooking.GetLicense(Licence)[0].FeatureMAP1, 0));
    }
}
