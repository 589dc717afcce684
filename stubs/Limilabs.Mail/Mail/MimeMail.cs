// Stand-in for Limilabs Mail.dll (not on NuGet): the members TelviMex.Mail calls, handing on to MailKit/MimeKit.
using System.Text;
using Limilabs.Mail.Fluent;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;
using MimeKit;
using MimeKit.Text;

namespace Limilabs.Mail
{
    internal sealed class MimeMail : IMail
    {
        internal MimeMail(MimeMessage message) => Message = message;

        internal MimeMessage Message { get; }

        public string Subject => Message.Subject;

        public IList<MailBox> From => Message.From.Mailboxes.Select(MailBox.Of).ToList();

        public MailBox Sender => Message.Sender == null ? null : MailBox.Of(Message.Sender);

        public IList<MailAddress> To => Message.To.Mailboxes.Select(MailBox.Of).ToList<MailAddress>();

        public string MessageID => Message.MessageId;

        public DateTime? Date => Message.Headers.Contains(HeaderId.Date) ? Message.Date.LocalDateTime : null;

        public IList<MimeData> Attachments => Message.BodyParts.Where(p => p.IsAttachment || p is not TextPart).Select(MimeData.Of).ToList();

        public IList<MimeData> NonVisuals => Message.Attachments.Select(MimeData.Of).ToList();

        public ReplyBuilder Reply() => new(Message);

        public string GetBodyAsText(bool fromHtml) => Message.TextBody ?? (fromHtml ? HtmlToText(Message.HtmlBody ?? "") : "");

        public string GetBodyAsHtml(bool fromText) => Message.HtmlBody ?? (fromText ? new TextToHtml().Convert(Message.TextBody ?? "") : "");

        public byte[] Render()
        {
            using var stream = new MemoryStream();
            Message.WriteTo(stream);
            return stream.ToArray();
        }

        public void Save(string path) => Message.WriteTo(path);

        public IEnumerable<MimeData> ExtractAttachmentsFromInnerMessages() => Extract(Message);

        private static IEnumerable<MimeData> Extract(MimeMessage message) =>
            message.Attachments.SelectMany(a => a is MessagePart inner ? Extract(inner.Message).Prepend(MimeData.Of(a)) : new[] { MimeData.Of(a) });

        private static string HtmlToText(string html)
        {
            var text = new StringBuilder();
            var tokenizer = new HtmlTokenizer(new StringReader(html));
            while (tokenizer.ReadNextToken(out var token))
                if (token is HtmlDataToken data)
                    text.Append(data.Data);
            return text.ToString();
        }
    }
}
