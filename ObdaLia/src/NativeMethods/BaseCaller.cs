/*
 * Gives derived callers one static entry point per native function. Each entry point forwards to
 * Native64 when LicenseManager.Is64Bit is true and to Native32 otherwise, passing arguments and
 * returned codes through unchanged. The choice is made again on every call rather than stored.
 * Buffers passed as nint, such as json and err, belong to the caller, which allocates them before
 * each call and frees them afterwards.
 */
using System.Diagnostics.CodeAnalysis;

namespace ObdaLia.NativeMethods;

public abstract class BaseCaller
{
    protected static void NativeInit()
    {
        if (LicenseManager.Is64Bit)
            Native64.Init();
        else
            Native32.Init();
    }

    protected static void NativeDeInit()
    {
        if (LicenseManager.Is64Bit)
            Native64.DeInit();
        else
            Native32.DeInit();
    }

    /// <summary>
    /// The json pointer and jsonLength describe the caller's output buffer.
    /// NativeMethodsCaller.GetLicense2 first passes zero for both, then uses the returned uint as
    /// the length for a second call.
    /// </summary>
    protected static uint NativeGetLizenz2(string lizenz, string program, string user, string host, string userId,
        nint json, uint jsonLength, nint err, ref int errNummer)
    {
        return LicenseManager.Is64Bit
            ? Native64.GetLizenz2(lizenz, program, user, host, userId, json, jsonLength, err, ref errNummer)
            : Native32.GetLizenz2(lizenz, program, user, host, userId, json, jsonLength, err, ref errNummer);
    }

    /// <summary>
    /// arbeitsplatzlizenz receives 0 for a shareable licence and 1 otherwise, as chosen by
    /// NativeMethodsCaller.SetLicense.
    /// </summary>
    protected static uint NativeSetLizenz(string lizenz, string program, string version, string user, string host,
        string userId,
        int arbeitsplatzlizenz, nint err)
    {
        return LicenseManager.Is64Bit
            ? Native64.SetLizenz(lizenz, program, version, user, host, userId, arbeitsplatzlizenz, err)
            : Native32.SetLizenz(lizenz, program, version, user, host, userId, arbeitsplatzlizenz, err);
    }

    protected static uint NativeFreeLizenz(string lizenz, string program, string user, string host, string userId,
        nint err)
    {
        return LicenseManager.Is64Bit
            ? Native64.FreeLizenz(lizenz, program, user, host, userId, err)
            : Native32.FreeLizenz(lizenz, program, user, host, userId, err);
    }

    protected static void NativeSetLogPath(string path)
    {
        if (LicenseManager.Is64Bit)
            Native64.SetLogPath(path);
        else
            Native32.SetLogPath(path);
    }

    protected static void NativeSetTokenPath(string path)
    {
        if (LicenseManager.Is64Bit)
            Native64.SetTokenPath(path);
        else
            Native32.SetTokenPath(path);
    }

    protected static uint NativeGetLizInfo(string eintrag, nint inhalt)
    {
        return LicenseManager.Is64Bit
            ? Native64.GetLizInfo(eintrag, inhalt)
            : Native32.GetLizInfo(eintrag, inhalt);
    }

    protected static uint NativeSetLizenzUmsatz(string lizenz,
        string program,
        int monat,
        int jahr,
        double umsatz,
        nint err)
    {
        return LicenseManager.Is64Bit
            ? Native64.SetLizenzUmsatz(lizenz, program, monat, jahr, umsatz, err)
            : Native32.SetLizenzUmsatz(lizenz, program, monat, jahr, umsatz, err);
    }

    /// <summary>
    /// Takes a long, so the int feature maps passed by LicenseManager.CheckBitSet arrive here
    /// widened.
    /// </summary>
    protected static bool NativeBitGesetzt(long value, int index)
    {
        return LicenseManager.Is64Bit
            ? Native64.BitGesetzt(value, index)
            : Native32.BitGesetzt(value, index);
    }
}
