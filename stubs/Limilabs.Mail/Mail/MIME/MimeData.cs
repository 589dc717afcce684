// Stand-in for Limilabs Mail.dll (not on NuGet): the members TelviMex.Mail calls, handing on to MailKit/MimeKit.
using MimeKit;

namespace Limilabs.Mail.MIME
{
    /// <summary>One part of a mail: an attachment, an inline image or an attached mail.</summary>
    public class MimeData
    {
        internal MimeData(MimeEntity entity) => Entity = entity;

        internal MimeEntity Entity { get; }

        public string ContentId
        {
            get => Entity.ContentId;
            set => Entity.ContentId = value;
        }

        public string FileName => Entity.ContentDisposition?.FileName ?? Entity.ContentType.Name;

        /// <summary>The decoded content; for an attached mail its .eml bytes.</summary>
        public byte[] Data
        {
            get
            {
                using var stream = new MemoryStream();
                Save(stream);
                return stream.ToArray();
            }
        }

        public void Save(Stream stream)
        {
            if (Entity is MessagePart part)
                part.Message.WriteTo(stream);
            else
                ((MimePart)Entity).Content.DecodeTo(stream);
        }

        internal static MimeData Of(MimeEntity entity) => entity is MessagePart ? new MimeRfc822(entity) : new MimeData(entity);
    }
}
