// Stand-in for Limilabs Mail.dll (not on NuGet): the members TelviMex.Mail calls, handing on to MailKit/MimeKit.
using Limilabs.Mail.Fluent;
using Limilabs.Mail.Headers;
using Limilabs.Mail.MIME;

namespace Limilabs.Mail
{
    public interface IMail
    {
        string Subject { get; }

        IList<MailBox> From { get; }

        MailBox Sender { get; }

        IList<MailAddress> To { get; }

        string MessageID { get; }

        DateTime? Date { get; }

        /// <summary>Every part that is not a text body: attachments and inline images.</summary>
        IList<MimeData> Attachments { get; }

        IList<MimeData> NonVisuals { get; }

        ReplyBuilder Reply();

        /// <summary>The text body; when it is missing, the HTML body as text if fromHtml, else "".</summary>
        string GetBodyAsText(bool fromHtml);

        /// <summary>The HTML body; when it is missing, the text body as HTML if fromText, else "".</summary>
        string GetBodyAsHtml(bool fromText);

        /// <summary>The message as .eml bytes.</summary>
        byte[] Render();

        void Save(string path);

        /// <summary>The attachments, and for each attached mail the mail itself and its attachments.</summary>
        IEnumerable<MimeData> ExtractAttachmentsFromInnerMessages();
    }
}
