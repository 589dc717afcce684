// Stand-in for Limilabs Mail.dll (not on NuGet): the members TelviMex.Mail calls, handing on to MailKit/MimeKit.
using MimeKit;

namespace Limilabs.Mail.Headers
{
    public abstract class MailAddress
    {
        /// <summary>The address as written in a header, e.g. Name &lt;a@b.de&gt;.</summary>
        public abstract string Render();
    }

    public class MailBox : MailAddress
    {
        public MailBox(string address, string name = null)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }

        public string Name { get; }

        public override string Render() => ToMime().ToString();

        internal static MailBox Of(MailboxAddress mailbox) => new(mailbox.Address, mailbox.Name);

        internal MailboxAddress ToMime() => new(Name, Address);
    }
}
