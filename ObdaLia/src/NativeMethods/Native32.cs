using System.Runtime.InteropServices;

namespace ObdaLia.NativeMethods;

/// <summary>
/// Entry points of the maker's native licence library for 32-bit processes.
/// </summary>
internal static class Native32
{
    /// <summary>
    /// Given without an extension. The runtime adds the platform's library suffix when it probes,
    /// and the file must be loadable by a 32-bit process.
    /// </summary>
    private const string Library = "ObdaLia32";

    /// <summary>
    /// CharSet.Unicode marshals every string parameter in this class as UTF-16.
    /// </summary>
    [DllImport(Library, CharSet = CharSet.Unicode)]
    public static extern void Init();

    [DllImport(Library, CharSet = CharSet.Unicode)]
    public static extern void DeInit();

    /// <summary>
    /// json and err are raw pointers. The caller owns those buffers and must keep them valid for
    /// the call. errNummer is written back through ref.
    /// </summary>
    [DllImport(Library, CharSet = CharSet.Unicode)]
    public static extern uint GetLizenz2(string lizenz, string program, string user, string host, string userId,
        nint json, uint jsonLength, nint err, ref int errNummer);

    [DllImport(Library, CharSet = CharSet.Unicode)]
    public static extern uint SetLizenz(string lizenz, string program, string version, string user, string host,
        string userId, int arbeitsplatzlizenz, nint err);

    [DllImport(Library, CharSet = CharSet.Unicode)]
    public static extern uint FreeLizenz(string lizenz, string program, string user, string host, string userId, nint err);

    [DllImport(Library, CharSet = CharSet.Unicode)]
    public static extern void SetLogPath(string path);

    [DllImport(Library, CharSet = CharSet.Unicode)]
    public static extern void SetTokenPath(string path);

    [DllImport(Library, CharSet = CharSet.Unicode)]
    public static extern uint GetLizInfo(string eintrag, nint inhalt);

    [DllImport(Library, CharSet = CharSet.Unicode)]
    public static extern uint SetLizenzUmsatz(string lizenz, string program, int monat, int jahr, double umsatz, nint err);

    /// <summary>
    /// MarshalAs Bool reads a 4-byte Win32 BOOL, where any nonzero value is true.
    /// </summary>
    [DllImport(Library, CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool BitGesetzt(long value, int index);
}
