/*
 * Wraps an INativeMethods implementation behind ILicenseManager and reports each licence operation
 * twice: once as a return value and once through the OnResult event. Create builds the native
 * layer, which defaults to a NativeMethodsCaller. It runs that layer's Init and only then
 * constructs the manager, so every instance starts with an initialised native layer. Close or
 * Dispose later runs DeInit on that same object. The query, book, free and revenue methods first
 * reject blank fields without touching the native layer, then forward the call and turn any
 * exception into a failed LicenseResult carrying its message. The bit-test helpers work on
 * feature-map integers like those in GetLicenseResult.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using ObdaLia.Models;
using ObdaLia.NativeMethods;

namespace ObdaLia;

public class LicenseManager : ILicenseManager, IDisposable
{
    /// <summary>
    /// Set once in the private constructor, so the only way to supply a different native layer is
    /// the Create parameter.
    /// </summary>
    private readonly INativeMethods _nativeMethods;
    /// <summary>
    /// Marshal.SizeOf of a native-sized integer is the pointer width of the running process in
    /// bytes, so 8 bytes times 8 gives 64 in a 64-bit process and 4 times 8 gives 32 otherwise;
    /// BaseCaller reads this on every call to pick its bindings.
    /// </summary>
    public static bool Is64Bit => Marshal.SizeOf(nint.Zero) * 8 == 64;
    /// <summary>
    /// Raised once by each GetLicense, BookLicense, FreeLicense and AddRevenue call on success, on
    /// validation failure and on a caught exception alike, and by FeatureMapContains only when
    /// flags is rejected.
    /// </summary>
    public event EventHandler<LicenseResult>? OnResult;

    /// <summary>
    /// Private so that instances come only from Create, which has already run Init on the native
    /// layer.
    /// </summary>
    [RequiresUnreferencedCode("LicenseManager is only supported natively.")]
    private LicenseManager(INativeMethods nativeMethods)
    {
        _nativeMethods = nativeMethods;
    }

    /// <summary>
    /// Creates a new LicenseManager
    /// </summary>
    /// <returns>LicenseManager</returns>
    public static ILicenseManager Create(INativeMethods? nativeMethods = null)
    {
        nativeMethods ??= new NativeMethodsCaller();
        // Init runs before the manager exists, so if it throws, the exception leaves Create and no
        // instance is returned.
        nativeMethods.Init();
        return new LicenseManager(nativeMethods);
    }
    /// <summary>
    /// True only when all six values are non-null and contain at least one non-whitespace
    /// character; BookLicense and FreeLicense share this check.
    /// </summary>
    private static bool ValidateRequest(string licenseCode, string programCode, string programVersion, string userName, string hostName, string userId)
    {
        return !string.IsNullOrWhiteSpace(licenseCode)
               && !string.IsNullOrWhiteSpace(programCode)
               && !string.IsNullOrWhiteSpace(programVersion)
               && !string.IsNullOrWhiteSpace(userName)
               && !string.IsNullOrWhiteSpace(hostName)
               && !string.IsNullOrWhiteSpace(userId);
    }

    /// <summary>
    /// GetLicense returns the license information for a given license code and program code
    /// </summary>
    [SuppressMessage("Trimming", "IL2026:Members annotated with \'RequiresUnreferencedCodeAttribute\' require dynamic access otherwise can break functionality when trimming application code", Justification = "<Pending>")]
    public List<GetLicenseResult> GetLicense(License license)
    {
        List<GetLicenseResult> res;
        LicenseResult eventResult;

        // Only the two codes needed for a lookup are checked; if either is blank, a failed result
        // is raised and an empty list is returned without calling the native layer.
        if (string.IsNullOrWhiteSpace(license.LicenseCode) || string.IsNullOrWhiteSpace(license.ProgramCode))
        {
            var result1 = new LicenseResult { Success = false, Errortext = "Problem beim Abrufen der Lizenzdetails. Möglicherweise sind nicht alle Felder gesetzt" };
            OnResult?.Invoke(this, result1);
            return [];
        }

        try
        {
            // Success here means only that the native call and its JSON parsing did not throw; the
            // returned list is passed through as it is.
            res = _nativeMethods.GetLicense2(license.LicenseCode, license.ProgramCode);
            eventResult = new LicenseResult { Success = true };
        }
        catch (Exception e)
        {
            res = [];
            eventResult = new LicenseResult { Success = false, Errortext = e.Message };
        }

        // Raised after the try block so that the success path and the exception path each report
        // exactly once.
        OnResult?.Invoke(this, eventResult);
        return res;
    }

    /// <summary>
    /// BookLicense books the given license
    /// </summary>
    [SuppressMessage("Trimming", "IL2026:Members annotated with \'RequiresUnreferencedCodeAttribute\' require dynamic access otherwise can break functionality when trimming application code", Justification = "<Pending>")]
    public bool BookLicense(License license, string userName, string hostName, string userId)
    {
        LicenseResult eventResult;
        // All six fields must be present; if any is missing, the method returns false and raises a
        // failed event with a fixed message instead of making a native call.
        if (!ValidateRequest(license.LicenseCode, license.ProgramCode, license.ProgramVersion, userName, hostName, userId))
        {
            var result1 = new LicenseResult { Success = false, Errortext = "Problem beim buchen der Lizenz. Möglicherweise sind nicht alle Felder gesetzt" };
            OnResult?.Invoke(this, result1);
            return false;
        }
        try
        {
            // The native layer's own LicenseResult, including its error code, becomes the event
            // payload, and its Success becomes the return value.
            eventResult = _nativeMethods.SetLicense(license.LicenseCode, license.ProgramCode,
                license.ProgramVersion, userName, hostName, userId, license.Shareable);
        }
        catch (Exception e)
        {
            eventResult = new LicenseResult { Success = false, Errortext = e.Message };
        }
        OnResult?.Invoke(this, eventResult);
        return eventResult.Success;
    }

    /// <summary>
    /// FreeLicense frees the given license
    /// </summary>
    [SuppressMessage("Trimming", "IL2026:Members annotated with \'RequiresUnreferencedCodeAttribute\' require dynamic access otherwise can break functionality when trimming application code", Justification = "<Pending>")]
    public bool FreeLicense(License license, string userName, string hostName, string userId)
    {
        LicenseResult eventResult;
        // ProgramVersion is part of this check even though it is not forwarded to the native
        // FreeLicense call below.
        if (!ValidateRequest(license.LicenseCode, license.ProgramCode, license.ProgramVersion, userName, hostName, userId))
        {
            var result1 = new LicenseResult { Success = false, Errortext = "Problem beim freigeben der Lizenz. Möglicherweise sind nicht alle Felder gesetzt" };
            OnResult?.Invoke(this, result1);
            return false;
        }

        try
        {
            eventResult = _nativeMethods.FreeLicense(license.LicenseCode, license.ProgramCode, userName, hostName, userId);
        }
        catch (Exception e)
        {
            eventResult = new LicenseResult { Success = false, Errortext = e.Message };
        }
        OnResult?.Invoke(this, eventResult);
        return eventResult.Success;
    }
    /// <summary>
    /// Book revenue for a given month and year, the percent is optional and defaults to 100%
    /// Revenue is calculated as amount * percent / 100
    /// </summary>
    [SuppressMessage("Trimming", "IL2026:Members annotated with \'RequiresUnreferencedCodeAttribute\' require dynamic access otherwise can break functionality when trimming application code", Justification = "<Pending>")]
    public bool AddRevenue(License license, double amount, double percent = 100)
    {
        // Uses the current local month and year, so the same call books into a different period
        // after a month boundary.
        return AddRevenue(license, amount, percent, DateTime.Now.Month, DateTime.Now.Year);
    }

    /// <summary>
    /// Book revenue for a given month and year, the percent is optional and defaults to 100%
    /// Revenue is calculated as amount * percent / 100
    /// </summary>
    [SuppressMessage("Trimming", "IL2026:Members annotated with \'RequiresUnreferencedCodeAttribute\' require dynamic access otherwise can break functionality when trimming application code", Justification = "<Pending>")]
    public bool AddRevenue(License license, double amount, double percent, int month, int year)
    {
        LicenseResult eventResult;
        // Only the licence and program codes are required; month, year, amount and percent reach
        // the native layer unchecked.
        if (string.IsNullOrWhiteSpace(license.LicenseCode) || string.IsNullOrWhiteSpace(license.ProgramCode))
        {
            var result1 = new LicenseResult { Success = false, Errortext = "Problem beim Abrufen der Lizenzdetails. Möglicherweise sind nicht alle Felder gesetzt" };
            OnResult?.Invoke(this, result1);
            return false;
        }

        try
        {
            // The booked value is amount scaled by percent. For example, amount 200 with percent
            // 50 gives 200 * 0.5 = 100, and the default percent of 100 passes amount unchanged.
            eventResult = _nativeMethods.SetLicenseRevenue(license.LicenseCode, license.ProgramCode, month, year, amount * (percent / 100));
        }
        catch (Exception e)
        {
            eventResult = new LicenseResult { Success = false, Errortext = e.Message };
        }
        OnResult?.Invoke(this, eventResult);
        return eventResult.Success;
    }

    /// <summary>
    /// CheckBitSet checks if the bit is set in the featureMap
    /// </summary>
    public bool CheckBitSet(int? featureMap, int? bitIndex)
    {
        // Null arguments become 0, and the int map widens to the long that the native bit test
        // takes, so a null map is tested as an empty one.
        return _nativeMethods.IsBitSet(featureMap ?? 0, bitIndex ?? 0);
    }

    /// <summary>
    /// CheckBitSetManuell checks if the bit is set in the feature map, manually
    /// </summary>
    public bool CheckBitSetManuell(int? featureMap, int? bitIndex)
    {
        // Builds a mask with only bit bitIndex set and compares the masked map with it, without
        // any native call. For example, map 5 (binary 101) with index 2 gives mask 4, and 5 & 4 =
        // 4, so the result is true; index 1 gives mask 2, and 5 & 2 = 0, so the result is false.
        int? re = bitIndex;
        int? wert = 1 << re;
        int? ergebnis1 = featureMap & wert;
        int? ergebnis2 = wert;
        return (ergebnis1 == ergebnis2);
    }

    /// <summary>
    /// FeatureMapContains checks if the feature map contains the flags
    /// </summary>
    public bool FeatureMapContains(int? featureMap, int? flags)
    {
        const int minvalue = 1;
        // Every bit in flags must also be set in featureMap. For example, map 7 with flags 6 gives
        // 7 & 6 = 6, which is true, while map 5 with flags 6 gives 4, which is false.
        if (!(flags < minvalue))
        {
            int? ergebnis1 = featureMap & flags;
            var ergebnis2 = flags;
            return (ergebnis1 == ergebnis2);
        }
        // Flags below 1 raise an event whose Success is not assigned here, and the method returns
        // false.
        OnResult?.Invoke(this, new LicenseResult { Errortext = "Flags darf nicht kleiner als 1 sein!" });
        return false;
    }

    [SuppressMessage("Trimming", "IL2026:Members annotated with \'RequiresUnreferencedCodeAttribute\' require dynamic access otherwise can break functionality when trimming application code", Justification = "<Pending>")]
    public void SetLogPath(string path)
    {
        // Forwarded unchanged to the native layer; the path is not checked at this level.
        _nativeMethods.SetLogPath(path);
    }

    [SuppressMessage("Trimming", "IL2026:Members annotated with \'RequiresUnreferencedCodeAttribute\' require dynamic access otherwise can break functionality when trimming application code", Justification = "<Pending>")]
    public void SetTokenPath(string path)
    {
        _nativeMethods.SetTokenPath(path);
    }

    [SuppressMessage("Trimming", "IL2026:Members annotated with \'RequiresUnreferencedCodeAttribute\' require dynamic access otherwise can break functionality when trimming application code", Justification = "<Pending>")]
    public void Close()
    {
        // Releases the native layer that was initialised in Create; Dispose also ends here.
        _nativeMethods.DeInit();
    }

    public void Dispose()
    {
        Close();
        GC.SuppressFinalize(this);
    }
}
