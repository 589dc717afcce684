using System.Reflection;
using ObdaLia;
using ObdaLia.Models;
using ObdaLia.NativeMethods;

namespace TelviMex.Basic.Tests;

/// <summary>
/// The maker's native licence library is not here: every call answers as its absence makes it answer.
/// </summary>
public class LicenceTests
{
    [Fact]
    public void Without_the_native_library_no_licence_is_created_booked_freed_or_read()
    {
        Assert.Throws<DllNotFoundException>(() => LicenseManager.Create());
        // A manager past the failed Init, on the real native layer.
        var manager = (ILicenseManager)typeof(LicenseManager).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0].Invoke([new NativeMethodsCaller()]);
        var results = new List<LicenseResult>();
        manager.OnResult += (_, r) => results.Add(r);
        var licence = new License("KEY-1", "6969", "1", true);

        // These report through OnResult and answer empty or false rather than throwing.
        Assert.Empty(manager.GetLicense(licence));
        Assert.False(manager.BookLicense(licence, "erika", "host", "1"));
        Assert.False(manager.FreeLicense(licence, "erika", "host", "1"));
        Assert.False(manager.AddRevenue(licence, 200, 25));

        // Checked before the bit calls below add their own result.
        Assert.All(results, r => Assert.Contains("ObdaLia", r.Errortext));
        Assert.Throws<DllNotFoundException>(() => manager.CheckBitSet(1, 0));
        Assert.Throws<DllNotFoundException>(() => manager.SetLogPath("/tmp"));
        Assert.Throws<DllNotFoundException>(() => manager.Close());
        // 10 is binary 1010: counting from 0, bit 3 is set and bit 2 is not.
        Assert.Equal([true, false, true, false, false], new[] { manager.CheckBitSetManuell(10, 3), manager.CheckBitSetManuell(10, 2),
            manager.FeatureMapContains(13, 5), manager.FeatureMapContains(13, 6), manager.FeatureMapContains(13, 0) });
        // The call with 0 comes last, so its rejection is the last result.
        Assert.Equal("Flags darf nicht kleiner als 1 sein!", results[^1].Errortext);
    }
}
