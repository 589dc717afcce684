// Stand-in for Limilabs Mail.dll (not on NuGet): the members TelviMex.Mail calls, handing on to MailKit/MimeKit.
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;
using MimeKit;

namespace Limilabs.Mail
{
    public class MailBuilder
    {
        private readonly BodyBuilder body = new();

        public IList<MailBox> From { get; } = new List<MailBox>();

        public IList<MailBox> To { get; } = new List<MailBox>();

        public IList<MailBox> Cc { get; } = new List<MailBox>();

        public IList<MailBox> Bcc { get; } = new List<MailBox>();

        public string Subject { get; set; }

        public string Html { get; set; }

        /// <summary>The mail this one answers, for In-Reply-To and References.</summary>
        internal MimeMessage Replied { get; set; }

        /// <summary>An image the HTML shows through cid:ContentId.</summary>
        public MimeData AddVisual(string path) => MimeData.Of(body.LinkedResources.Add(path));

        public MimeData AddAttachment(string path) => MimeData.Of(body.Attachments.Add(path));

        public IMail Create()
        {
            var message = new MimeMessage { Subject = Subject };
            message.From.AddRange(From.Select(m => m.ToMime()));
            message.To.AddRange(To.Select(m => m.ToMime()));
            message.Cc.AddRange(Cc.Select(m => m.ToMime()));
            message.Bcc.AddRange(Bcc.Select(m => m.ToMime()));
            if (Replied?.MessageId != null)
            {
                message.InReplyTo = Replied.MessageId;
                message.References.AddRange(Replied.References);
                message.References.Add(Replied.MessageId);
            }
            body.HtmlBody = Html;
            message.Body = body.ToMessageBody();
            return new MimeMail(message);
        }

        public IMail CreateFromEml(byte[] eml) => new MimeMail(MimeMessage.Load(new MemoryStream(eml)));

        public IMail CreateFromEmlFile(string path) => new MimeMail(MimeMessage.Load(path));
    }
}
