/*
 * Implements INativeMethods on top of BaseCaller's wrappers by passing text through unmanaged
 * memory. Most methods allocate a 510-byte buffer with AllocHGlobal and let the native function
 * write into it. They then read the text back with PtrToStringAuto up to the first null character,
 * free the buffer, and report a return code of 0 as success while keeping the raw code in
 * ErrorCode. GetLicense2 instead makes a sizing call and then a fetch call, and parses the result
 * as JSON. Init and DeInit must bracket the other calls, and Dispose runs DeInit.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text.Json;
using ObdaLia.Models;

namespace ObdaLia.NativeMethods;

/// <inheritdoc />
[RequiresUnreferencedCode("Native Methods")]
public class NativeMethodsCaller : BaseCaller, INativeMethods, IDisposable
{
    /// <inheritdoc />
    [RequiresUnreferencedCode("Native Methods")]
    public void Init()
    {
        NativeInit();
    }

    /// <inheritdoc />
    [RequiresUnreferencedCode("Native Methods")]
    public void DeInit()
    {
        NativeDeInit();
    }

    /// <inheritdoc />
    [RequiresUnreferencedCode("Native Methods")]
    public List<GetLicenseResult> GetLicense2(string licenseCode, string programCode)
    {
        // jsonS serves as the error buffer for both native calls below.
        var jsonS = Marshal.AllocHGlobal(510);
        var intErr = 0;
        // This first call passes a zero pointer and zero length, so the native side only reports
        // the needed length l.
        var l = NativeGetLizenz2(licenseCode, programCode, "", "", "", 0, 0, jsonS, ref intErr);
        // Allocates l * 2 bytes, so l = 100 gives 200 bytes; the second call receives l as the
        // buffer length.
        var json = Marshal.AllocHGlobal((int)l * 2);
        NativeGetLizenz2(licenseCode, programCode, "", "", "", json, l, jsonS, ref intErr);
        Marshal.FreeHGlobal(jsonS);
        // A missing string becomes empty, which ToJson turns into null rather than an empty list.
        var str = Marshal.PtrToStringAuto(json) ?? "";
        Marshal.FreeHGlobal(json);
        return ToJson<List<GetLicenseResult>>(str);
    }

    /// <inheritdoc />
    [RequiresUnreferencedCode("Native Methods")]
    public LicenseResult SetLicense(string licenseCode, string programCode, string version, string userName,
        string hostName, string userId, bool shareable)
    {
        var err = Marshal.AllocHGlobal(510);
        // A shareable licence is passed as 0 and a non-shareable one as 1.
        var result = NativeSetLizenz(licenseCode, programCode, version, userName, hostName, userId, shareable ? 0 : 1, err);
        var errStr = Marshal.PtrToStringAuto(err) ?? "";
        Marshal.FreeHGlobal(err);
        // Any non-zero code counts as failure and is kept in ErrorCode, so callers can tell
        // failures apart.
        return new LicenseResult { Errortext = errStr, Success = result == 0, ErrorCode = result };
    }

    /// <inheritdoc />
    [RequiresUnreferencedCode("Native Methods")]
    public LicenseResult FreeLicense(string licenseCode, string programCode, string userName, string hostName,
        string userId)
    {
        var err = Marshal.AllocHGlobal(510);
        var result = NativeFreeLizenz(licenseCode, programCode, userName, hostName, userId, err);
        var errStr = Marshal.PtrToStringAuto(err) ?? "";
        Marshal.FreeHGlobal(err);
        return new LicenseResult { Errortext = errStr, Success = result == 0, ErrorCode = result };
    }

    /// <inheritdoc />
    [RequiresUnreferencedCode("Native Methods")]
    public void SetLogPath(string path)
    {
        NativeSetLogPath(path);
    }

    /// <inheritdoc />
    [RequiresUnreferencedCode("Native Methods")]
    public void SetTokenPath(string path)
    {
        NativeSetTokenPath(path);
    }

    /// <inheritdoc />
    [RequiresUnreferencedCode("Native Methods")]
    public LicenseResult GetLicenseInfo(string eintrag, string inhalt)
    {
        var pnt = Marshal.AllocHGlobal(510);
        // The buffer receives text for the entry named by eintrag, and that text is returned in
        // Errortext.
        var result = NativeGetLizInfo(eintrag, pnt);
        var str = Marshal.PtrToStringAuto(pnt) ?? "";
        Marshal.FreeHGlobal(pnt);
        return new LicenseResult { Errortext = str, Success = result == 0, ErrorCode = result };
    }

    /// <inheritdoc />
    [RequiresUnreferencedCode("Native Methods")]
    public LicenseResult SetLicenseRevenue(string licenseCode, string programCode, int month, int year,
        double revenue)
    {
        var pnt = Marshal.AllocHGlobal(510);
        // revenue arrives here already scaled by percent in LicenseManager.AddRevenue.
        var result = NativeSetLizenzUmsatz(licenseCode, programCode, month, year, revenue, pnt);
        var str = Marshal.PtrToStringAuto(pnt) ?? "";
        Marshal.FreeHGlobal(pnt);
        return new LicenseResult { Errortext = str, Success = result == 0, ErrorCode = result };
    }

    /// <inheritdoc />
    [RequiresUnreferencedCode("Native Methods")]
    public bool IsBitSet(long value, int index)
    {
        return NativeBitGesetzt(value, index);
    }

    private static T? ToJson<T>(string json) where T : class
    {
        // Blank input yields null instead of throwing. Otherwise System.Text.Json deserialises
        // with default options and throws JsonException on malformed text, which
        // LicenseManager.GetLicense catches.
        return string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize<T>(json);
    }
    
    /// <inheritdoc />
    public void Dispose()
    {
        DeInit();
        GC.SuppressFinalize(this);
    }
}
