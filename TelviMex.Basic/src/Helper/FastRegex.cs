using System.Text.RegularExpressions;

namespace TelviMex.Basic.Helper
{
    public static partial class FastRegex
    {
        // https://stackoverflow.com/a/6041965
        [GeneratedRegex(@"(?:[a-z][\w-]+:(?:/{1,3}([^./]*:[^./]*@){0,1})|www\d{0,3}[.]|ftp[.]|[a-z0-9.\-]+[.][a-z]{2,4}/)(?:[^\s()<>]+|\([^\s<>]*\))+(?:\([^\s<>]*\)|[^\s`!()\[\]{};:'"".,<>?«»“”‘’])", RegexOptions.IgnoreCase)]
        public static partial Regex UrlRegex();
    }
}
