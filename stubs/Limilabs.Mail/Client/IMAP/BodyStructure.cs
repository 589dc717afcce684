// Stand-in for Limilabs Mail.dll (not on NuGet): the members TelviMex.Mail calls, handing on to MailKit/MimeKit.
using MailKit;

namespace Limilabs.Client.IMAP
{
    /// <summary>Which parts of a mail on the server hold the HTML and the text body (null where there is none).</summary>
    public class BodyStructure
    {
        internal BodyStructure(MimeStructure html, MimeStructure text)
        {
            Html = html;
            Text = text;
        }

        public MimeStructure Html { get; }

        public MimeStructure Text { get; }
    }

    public class MimeStructure
    {
        private MimeStructure(UniqueId uid, BodyPartBasic part)
        {
            Uid = uid;
            Part = part;
        }

        internal UniqueId Uid { get; }

        internal BodyPartBasic Part { get; }

        internal static MimeStructure Of(UniqueId uid, BodyPartBasic part) => part == null ? null : new(uid, part);
    }
}
