/*
 * Loads .eml files through the Limilabs MailBuilder, returning either the parsed mail object or
 * its body rendered as HTML.
 */
namespace TelviMex.Mail
{
    public class clMailFromFile
    {
        public Limilabs.Mail.IMail GetMailByFile(string pfad)
        {
            if (System.IO.File.Exists(pfad))
            {
                var builder = new Limilabs.Mail.MailBuilder();
                return builder.CreateFromEmlFile(pfad);
            }
            else
            {
                // A missing path returns null here, while OpenMailFile does no existence check at
                // all.
                return null;
            }

        }

        public string OpenMailFile(string pfad)
        {
            var builder = new Limilabs.Mail.MailBuilder();
            var ePost = builder.CreateFromEmlFile(pfad);

            return ePost.GetBodyAsHtml(true);

        }
    }
}
