// Stand-in for Limilabs Mail.dll (not on NuGet): the .msg reader TelviMex.Mail calls, handing on to MsgReader and MimeKit.
using MimeKit;
using MsgReader.Outlook;

namespace Limilabs.Mail.MSG
{
    public enum MsgType { Unknown, Note }

    /// <summary>Reads an Outlook .msg file; a mail (Note) is turned into a MIME mail.</summary>
    public class MsgConverter : IDisposable
    {
        private readonly Storage.Message msg;

        public MsgConverter(string path) => msg = new Storage.Message(path);

        public MsgType Type => msg.Type is MessageType.Email or MessageType.EmailClearSigned or MessageType.EmailEncryptedAndMaybeSigned ? MsgType.Note : MsgType.Unknown;

        public IMail CreateMessage() => new MimeMail(ToMime(msg));

        public void Dispose() => msg.Dispose();

        private static MimeMessage ToMime(Storage.Message msg)
        {
            var message = new MimeMessage { Subject = msg.Subject };
            if (msg.Sender?.Email != null)
                message.From.Add(message.Sender = new MailboxAddress(msg.Sender.DisplayName, msg.Sender.Email));
            foreach (var r in msg.Recipients.Where(r => r.Email != null))
                (r.Type == RecipientType.Cc ? message.Cc : r.Type == RecipientType.Bcc ? message.Bcc : message.To).Add(new MailboxAddress(r.DisplayName, r.Email));
            if (msg.SentOn != null)
                message.Date = msg.SentOn.Value;
            var body = new BodyBuilder { TextBody = msg.BodyText, HtmlBody = msg.BodyHtml };
            foreach (var attachment in msg.Attachments)
            {
                if (attachment is Storage.Attachment file)
                    (file.IsInline ? body.LinkedResources : body.Attachments).Add(file.FileName, file.Data).ContentId = file.ContentId;
                else if (attachment is Storage.Message inner)
                    body.Attachments.Add(new MessagePart
                    {
                        Message = ToMime(inner),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment) { FileName = Path.ChangeExtension(inner.FileName, ".eml") }
                    });
            }
            message.Body = body.ToMessageBody();
            return message;
        }
    }
}
