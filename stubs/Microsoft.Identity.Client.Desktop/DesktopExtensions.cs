// Stand-in for Microsoft.Identity.Client.Desktop (not on NuGet): the Windows embedded browser that TelviMex.Mail.OAUTH
// asks MSAL for. There is no Windows browser control here, so the builder stays as it is and MSAL signs in
// interactively with its own browser support, which on this system takes only a loopback (http://localhost)
// redirect address.
namespace Microsoft.Identity.Client
{
    public static class DesktopExtensions
    {
        /// <summary>Sign-in in an embedded Windows browser: here MSAL's own interactive sign-in.</summary>
        public static PublicClientApplicationBuilder WithWindowsEmbeddedBrowserSupport(this PublicClientApplicationBuilder builder) => builder;
    }
}
