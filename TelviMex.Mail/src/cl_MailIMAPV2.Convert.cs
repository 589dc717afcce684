using MimeKit;
using System.IO;

namespace TelviMex.Mail
{
    public partial class cl_MailIMAPV2
    {
        /// <summary>
        /// Reads the MailKit message back as Mail.dll mail, so the import gets GesamteEmail as
        /// from cl_MailIMAP.
        /// </summary>
        private cl_SYRINEXMail_Inhalt ConvertMimeMessageToSYRINEXMail(MimeMessage message, string uid)
        {
            using (var eml = new MemoryStream())
            {
                message.WriteTo(eml);
                return MailtoSYRINEXMail(new Limilabs.Mail.MailBuilder().CreateFromEml(eml.ToArray()), uid);
            }
        }
    }
}
