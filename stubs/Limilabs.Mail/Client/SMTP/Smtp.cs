// Stand-in for Limilabs Mail.dll (not on NuGet): the members TelviMex.Mail calls, handing on to MailKit/MimeKit.
using Limilabs.Mail;
using MailKit.Net.Smtp;

namespace Limilabs.Client.SMTP
{
    public class Smtp : ClientBase<SmtpClient>
    {
        public Smtp() : base(new SmtpClient()) { }

        public void SendMessage(IMail mail) => Client.Send(((MimeMail)mail).Message);
    }
}
