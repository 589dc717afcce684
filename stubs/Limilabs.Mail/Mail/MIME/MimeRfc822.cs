// Stand-in for Limilabs Mail.dll (not on NuGet): the members TelviMex.Mail calls, handing on to MailKit/MimeKit.
using MimeKit;

namespace Limilabs.Mail.MIME
{
    public interface IMailContainer
    {
        IMail Message { get; }
    }

    /// <summary>An attached mail (message/rfc822).</summary>
    public class MimeRfc822 : MimeData, IMailContainer
    {
        internal MimeRfc822(MimeEntity entity) : base(entity) { }

        public IMail Message => new MimeMail(((MessagePart)Entity).Message);
    }
}
