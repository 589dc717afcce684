// Stand-in for Limilabs Mail.dll (not on NuGet): the members TelviMex.Mail calls, handing on to MailKit/MimeKit.
using Limilabs.Mail.Headers;
using MimeKit;

namespace Limilabs.Mail.Fluent
{
    public class ReplyBuilder
    {
        private readonly MimeMessage original;

        internal ReplyBuilder(MimeMessage original) => this.original = original;

        /// <summary>A builder addressed back to the sender, with "Re:" subject and the thread headers.</summary>
        public MailBuilder Reply(string from)
        {
            var builder = new MailBuilder { Subject = "Re: " + original.Subject, Replied = original };
            builder.From.Add(new MailBox(from));
            foreach (var mailbox in (original.ReplyTo.Count > 0 ? original.ReplyTo : original.From).Mailboxes)
                builder.To.Add(MailBox.Of(mailbox));
            return builder;
        }
    }
}
